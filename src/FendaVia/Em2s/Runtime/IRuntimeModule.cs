/*
 * Declares the runtime hooks a module receives, along with a base class whose hooks all do
 * nothing, so that a module overrides only the ones it needs. The base also implements the
 * simulation-step hooks of IExecutionApplicationModule, which
 * RuntimeExecutionApplicationModuleManager forwards to every registered module of that kind. The
 * three context classes carry what each runtime hook is given: either the configuration
 * application, or the entity store together with a service provider.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// A module joined to the runtime, told when the configuration is ready, when the runtime has
/// started and when the application shuts down.
/// </summary>
public interface IRuntimeModule
{
    void ConfigurationApplicationReady(ConfigurationApplicationStartedContext context);

    Task RuntimeStartedAsync(RuntimeStartedContext context);

    void ApplicationShutdown(ApplicationShutdownContext context);
}

/// <summary>
/// Every member is virtual with an empty body, so a subclass that overrides nothing is still a
/// valid module for both the runtime hooks and the simulation-step hooks.
/// </summary>
public abstract class RuntimeModuleBase : IRuntimeModule, IExecutionApplicationModule
{
    public virtual void ConfigurationApplicationReady(ConfigurationApplicationStartedContext context)
    {
    }

    /// <summary>
    /// Returns a completed task rather than null, so callers can await the default without a check.
    /// </summary>
    public virtual Task RuntimeStartedAsync(RuntimeStartedContext context)
    {
        return Task.CompletedTask;
    }

    public virtual void ApplicationShutdown(ApplicationShutdownContext context)
    {
    }

    public virtual void Loading(ExecutionApplicationLoadingContext context)
    {
    }

    public virtual void Loaded(ExecutionApplicationLoadedContext context)
    {
    }

    public virtual void Starting(ExecutionApplicationStartingContext context)
    {
    }

    public virtual void Started(ExecutionApplicationModuleStartedContext context)
    {
    }

    public virtual void Closing(ExecutionApplicationClosingContext context)
    {
    }
}

public class ConfigurationApplicationStartedContext(IConfigurationApplication application)
{
    public IConfigurationApplication Application { get; } = application;
}

/// <summary>
/// Holds the values given to its constructor without checking them, so null is passed through
/// unchanged.
/// </summary>
public class RuntimeStartedContext(IEntityStore entityStore, IServiceProvider serviceProvider)
{
    public IEntityStore EntityStore { get; } = entityStore;

    public IServiceProvider ServiceProvider { get; } = serviceProvider;
}

public class ApplicationShutdownContext(IEntityStore entityStore, IServiceProvider serviceProvider)
{
    public IEntityStore EntityStore { get; } = entityStore;

    public IServiceProvider ServiceProvider { get; } = serviceProvider;
}
