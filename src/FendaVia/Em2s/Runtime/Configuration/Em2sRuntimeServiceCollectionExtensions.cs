/*
 * Builds the runtime's dependency injection setup in one pass. The options object is created and
 * handed to setupAction first, and what that action records steers every later step. Next the
 * "Em2s" section is bound into the runtime configuration, and its parts are published as IOptions.
 * Then the runtime's services are registered. The event bus, the scheduler and the entity
 * extension service each have one instance shared by all their interfaces. Finally the repository
 * and post-configure actions from the options run, last of all.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.Runtime.Compute;
using FendaVia.Em2s.Runtime.Database;
using FendaVia.Em2s.Runtime.License;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.Runtime.VersionScope;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Alarms;
using Lordetro.Em2s.Bus;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s.Runtime.Configuration;

public static class Em2sRuntimeServiceCollectionExtensions
{
    /// <summary>
    /// Registers the runtime, its settings from the "Em2s" section, the host service that starts
    /// it and its health checks. The actions given to the options run last, so their
    /// registrations win over the defaults.
    /// </summary>
    public static Em2sRuntimeOptions AddEm2sRuntime(this IServiceCollection services, IConfiguration configuration, Action<Em2sRuntimeOptions>? setupAction = null)
    {
        ValidationHelper.IsNotNull(services, nameof(services));
        ValidationHelper.IsNotNull(configuration, nameof(configuration));

        // The options are built from the same collection and configuration, and are registered
        // here. Services such as Em2sSqlDatabase take this very instance in their constructors.
        var options = new Em2sRuntimeOptions(services, configuration);
        // This runs before anything reads the options, so modules, types to load and actions
        // recorded here are all seen by the steps below.
        setupAction?.Invoke(options);
        services.AddSingleton(options);

        var runtimeConfiguration = new Em2sRuntimeConfiguration();
        // The configuration values are bound first. RuntimeConfigurationAction then runs on the
        // bound object, so it can override any bound value.
        configuration.GetSection(Em2sRuntimeConfiguration.Key).Bind(runtimeConfiguration);
        options.RuntimeConfigurationAction?.Invoke(runtimeConfiguration);
        services.AddSingleton(runtimeConfiguration);
        // Options.Create wraps these fixed instances. Each IOptions value is the same object as
        // the matching part of runtimeConfiguration, and it does not reload when the configuration
        // changes.
        services.AddSingleton(Options.Create(runtimeConfiguration));
        services.AddSingleton(Options.Create(runtimeConfiguration.ExecutionOptions));
        services.AddSingleton(Options.Create(runtimeConfiguration.SchedulerOptions));
        services.AddSingleton(Options.Create(runtimeConfiguration.DumpGraphOptions));
        services.AddSingleton(Options.Create(runtimeConfiguration.ConfigurationOptions.CacheOptions));
        services.AddSingleton(Options.Create(runtimeConfiguration.LicenseOptions));
        services.AddSingleton(Options.Create(runtimeConfiguration.TimeSeriesOptions));
        // This is read after setupAction, so entity types added there reach the entity store
        // options.
        services.AddSingleton(Options.Create(new RuntimeEntityStoreOptions { EntityTypesToLoad = options.TypesToLoadInEntityStore }));
        // The callback runs when HostOptions is first resolved. By then runtimeConfiguration has
        // already been bound and adjusted.
        services.Configure<HostOptions>(host =>
        {
            host.ShutdownTimeout = runtimeConfiguration.ShutdownTimeout;
            // A runtime that fails to start stays Faulted in a running host, so /health reports it.
            host.BackgroundServiceExceptionBehavior = BackgroundServiceExceptionBehavior.Ignore;
        });

        // The module info list takes the module names in the order of the registry.
        var registeredModules = new RegisteredModules(options.ModuleRegistry.Modules);
        services.AddSingleton(registeredModules);
        services.AddSingleton(new ReadOnlyCollection<ApplicationModuleInfo>(registeredModules.Select(m => new ApplicationModuleInfo(m.Name)).ToList()));
        // The modules loaded from manifests register their own module service first (AddModuleService).
        services.TryAddSingleton<IModuleService, RuntimeModuleService>();
        // Any service that resolves Version receives the version of this assembly.
        services.AddSingleton(Assembly.GetExecutingAssembly().GetName().Version!);
        services.AddSingleton(new SiteApplication(runtimeConfiguration.ApplicationName));
        services.AddSingleton<ITimeService, RuntimeTimeService>();
        services.AddSingleton<IModelMetadata, ModelMetadata>();
        // The runtime's alarm listener passes each alarm event on to the listeners of RuntimeAlarmManagerOptions.
        services.AddSingleton<IAlarmListener, AggregatorAlarmListener>();
        services.AddSingleton<ExecutionApplicationConfiguration>();
        services.AddConfigurationStore();

        // Em2sRuntime is registered once as a concrete type. Both interfaces forward to it, so all
        // three resolve to one instance.
        services.AddSingleton<Em2sRuntime>();
        services.AddSingleton<IEm2sRuntime>(provider => provider.GetRequiredService<Em2sRuntime>());
        services.AddSingleton<IEm2sRuntimeInternal>(provider => provider.GetRequiredService<Em2sRuntime>());
        services.AddHostedService<Em2sHostedService>();
        services.AddHealthChecks()
            .AddCheck<Em2sRuntimeHealthCheck>("Em2sRuntime")
            .AddCheck<ConfigurationCacheHealthCheck>("ConfigurationCache");
        services.AddSingleton<ILicenseInfoProvider, LicenseInfoProvider>();
        // Em2sSqlDatabase reads its connection string when it is constructed, which is at its
        // first resolution.
        services.AddSingleton<IEm2sSqlDatabase, Em2sSqlDatabase>();

        // Em2sEventBusOptions is registered only when a bus setup action was given. Without one,
        // resolving it fails.
        if (options.BusSetupAction is not null)
        {
            var busOptions = new Em2sEventBusOptions();
            options.BusSetupAction(busOptions);
            services.AddSingleton(busOptions);
        }

        // The public and internal bus interfaces forward to one InProcessEventBus, so events
        // published through either reach the same subscribers.
        services.AddSingleton<InProcessEventBus>();
        services.AddSingleton<IEventBus>(provider => provider.GetRequiredService<InProcessEventBus>());
        services.AddSingleton<IInternalEventBus>(provider => provider.GetRequiredService<InProcessEventBus>());

        services.AddSingleton<IConfigurationApplication, RuntimeConfigurationApplication>();
        services.AddSingleton<IExecutionApplication, RuntimeExecutionApplication>();
        services.AddSingleton<IRuntimeCurrentVersionManager, RuntimeCurrentVersionManager>();
        services.AddSingleton<IRuntimeEntityStoreManager, RuntimeEntityStoreManager>();
        services.AddSingleton<IRuntimeExecutionContextManager, RuntimeExecutionContextManager>();
        services.AddSingleton<IRuntimeScopeDisposer, RuntimeScopeDisposer>();
        services.AddSingleton<IRuntimeVersionedServiceManager, RuntimeVersionedServiceManager>();
        services.AddSingleton<IExecutionApplicationServiceManager, RuntimeExecutionApplicationServiceManager>();
        services.AddSingleton<IExecutionApplicationModuleManager, RuntimeExecutionApplicationModuleManager>();
        services.AddSingleton<IExecutionManager, RuntimeExecutionManager>();
        // The scheduler is shared by IRuntimeScheduler and IScheduler in the same way.
        services.AddSingleton<RuntimeScheduler>();
        services.AddSingleton<IRuntimeScheduler>(provider => provider.GetRequiredService<RuntimeScheduler>());
        services.AddSingleton<IScheduler>(provider => provider.GetRequiredService<RuntimeScheduler>());
        services.AddSingleton<IRuntimeVersionManager, RuntimeVersionManager>();
        // These are transient factories. Each resolution asks for the current version, so a
        // consumer that stores the result keeps that version's instance after the version changes.
        services.AddTransient(provider => provider.GetRequiredService<IRuntimeEntityStoreManager>()
            .GetEntityStore(CurrentVersion(provider)));
        services.AddTransient(provider => provider.GetRequiredService<IRuntimeExecutionContextManager>()
            .GetExecutionContext(CurrentVersion(provider)));

        services.AddSingleton<TimeSeriesComputeSynchronization>();
        services.AddSingleton<TimeSeriesSynchronizedComputationStrategy>();
        services.AddSingleton<ITimeSeriesComputeStrategyFactory, TimeSeriesComputeStrategyFactory>();
        services.AddTransient<ITimeSeriesDependencyGraphFactory, DefaultTimeSeriesDependencyGraphFactory>();
        services.AddTimeSeriesStore();
        services.AddVersioned<ITimeSeriesManager, RuntimeTimeSeriesManager>();
        services.AddVersioned<ITimeSeriesForecastDataManager, RuntimeTimeSeriesForecastDataManager>();
        services.AddSingleton<RuntimeEntityExtensionService>();
        services.AddSingleton<EntityExtensionServiceBase>(provider => provider.GetRequiredService<RuntimeEntityExtensionService>());
        services.AddSingleton<IEntityExtensionService>(provider => provider.GetRequiredService<RuntimeEntityExtensionService>());

        services.AddHttpContextAccessor();
        services.AddSingleton<IConfigurationUserIdentityProvider, StatelessConfigurationUserIdentityProvider>();
        services.AddScoped<IScopedConfigurationUserIdentityProvider, RuntimeConfigurationUserIdentityProvider>();
        services.AddSingleton<IConfigurationUserScope, ConfigurationUserScope>();

        // One builder serves the three repository actions. Each of its calls adds a singleton, and
        // in Microsoft's container the last registration of a contract is the one resolved.
        var repositoryBuilder = new EntityStoreServiceRegistration(services);
        options.TimeSeriesRepositoryConfigureAction?.Invoke(repositoryBuilder);
        options.ForecastTimeSeriesRepositoryConfigureAction?.Invoke(repositoryBuilder);
        options.TimeSeriesDataSamplesCommentRepositoryConfigureAction?.Invoke(repositoryBuilder);

        // The post-configure actions run in list order and see the full collection, including the
        // repository registrations.
        foreach (var postConfigureServicesAction in options.PostConfigureServicesActions)
        {
            postConfigureServicesAction(services);
        }

        return options;
    }

    /// <summary>
    /// The entity store and execution context are those of the version the runtime currently runs,
    /// so they are transient and looked up on each resolution.
    /// </summary>
    private static int CurrentVersion(IServiceProvider provider)
    {
        // When there is no current version, resolving the entity store or execution context throws
        // instead of handing out a null.
        return provider.GetRequiredService<IRuntimeCurrentVersionManager>().GetCurrentVersion()
            ?? throw new InvalidOperationException("No configuration version is current.");
    }

    /// <summary>
    /// Adapts the four builder interfaces onto the service collection, registering each contract as
    /// a singleton, by type or by instance.
    /// </summary>
    private sealed class EntityStoreServiceRegistration(IServiceCollection services)
        : ITimeSeriesManagerBuilder, ITimeSeriesForecastDataManagerBuilder, IDataSamplesCommentManagerBuilder, IEntityStoreServiceRegistration
    {
        public void RegisterEntityStoreService(Type contractType, Type implementationType)
        {
            services.AddSingleton(contractType, implementationType);
        }

        public void RegisterEntityStoreService(Type contractType, object instance)
        {
            services.AddSingleton(contractType, instance);
        }
    }
}
