/*
 * Forwards each simulation-step hook to every registered module that implements
 * IExecutionApplicationModule and skips the other modules; subclasses of RuntimeModuleBase
 * qualify.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Configuration;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Tells the registered runtime modules, in registration order, of each step of a simulation.
/// </summary>
internal class RuntimeExecutionApplicationModuleManager(RegisteredModules registeredModules) : IExecutionApplicationModuleManager
{
    /// <summary>
    /// The filter runs again on each hook call, so every call sees the registered list as it stands
    /// at that moment.
    /// </summary>
    private IEnumerable<IExecutionApplicationModule> Modules => registeredModules.Modules.OfType<IExecutionApplicationModule>();

    public void Loading(ExecutionApplicationLoadingContext context) => Modules.ForEach(m => m.Loading(context));

    public void Loaded(ExecutionApplicationLoadedContext context) => Modules.ForEach(m => m.Loaded(context));

    public void Starting(ExecutionApplicationStartingContext context) => Modules.ForEach(m => m.Starting(context));

    public void Started(ExecutionApplicationModuleStartedContext context) => Modules.ForEach(m => m.Started(context));

    public void Closing(ExecutionApplicationClosingContext context) => Modules.ForEach(m => m.Closing(context));
}
