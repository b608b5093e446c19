/*
 * Runs the runtime lifecycle and keeps Status up to date for code that reads it. StartAsync checks
 * the license and database version, then takes one of four paths. Minimal mode starts the modules
 * at once. The maintenance flag, or an initial version that could not be created and has errors,
 * leaves the runtime in maintenance. Otherwise the latest closed version is applied, and modules
 * start only if it validates without errors. StopAsync hands every registered module a shutdown
 * context built on the current entity store, then disposes the configuration and execution
 * applications. Any exception that escapes either method sets Faulted and is rethrown.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using FendaVia.Em2s.Runtime.License;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.Runtime.VersionScope;
using FendaVia.Em2s.TimeSeries;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Runtime;

[ExcludeFromCodeCoverage]
internal class Em2sRuntime : IEm2sRuntimeInternal
{
    private readonly ILogger<Em2sRuntime> logger;
    private readonly IRuntimeCurrentVersionManager runtimeCurrentVersionManager;
    private readonly IRuntimeEntityStoreManager runtimeEntityStoreManager;
    private readonly ILicenseInfoProvider licenseInfoProvider;
    private readonly IModuleService moduleService;

    private readonly IConfigurationApplication configurationApplication;
    private readonly IExecutionApplication executionApplication;
    private readonly RegisteredModules registeredModules;
    private readonly IServiceProvider serviceProvider;
    private readonly IEm2sSqlDatabase em2sSqlDatabase;
    private readonly Em2sRuntimeOptions options;
    private readonly Em2sRuntimeConfiguration runtimeConfiguration;

    /// <summary>
    /// Starts at Created and only this class sets it: Starting, then Operational or Maintenance, or
    /// Stopping, then Stopped, or Faulted on failure.
    /// </summary>
    public RuntimeStatus Status { get; private set; } = RuntimeStatus.Created;

    public Em2sRuntime(IConfigurationApplication configurationApplication,
        IExecutionApplication executionApplication,
        RegisteredModules registeredModules,
        IServiceProvider serviceProvider,
        IEm2sSqlDatabase em2sSqlDatabase,
        ILogger<Em2sRuntime> logger,
        IRuntimeCurrentVersionManager runtimeCurrentVersionManager,
        IRuntimeEntityStoreManager runtimeEntityStoreManager,
        ILicenseInfoProvider licenseInfoProvider,
        IModuleService moduleService,
        Em2sRuntimeOptions options,
        Em2sRuntimeConfiguration runtimeConfiguration)
    {
        this.logger = logger;
        this.runtimeCurrentVersionManager = runtimeCurrentVersionManager;
        this.runtimeEntityStoreManager = runtimeEntityStoreManager;
        this.licenseInfoProvider = licenseInfoProvider;
        this.moduleService = moduleService;

        this.configurationApplication = configurationApplication;
        this.executionApplication = executionApplication;
        this.registeredModules = registeredModules;
        this.serviceProvider = serviceProvider;
        this.em2sSqlDatabase = em2sSqlDatabase;
        this.options = options;
        this.runtimeConfiguration = runtimeConfiguration;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Set before any check, so Starting is visible while the license, database and version
        // work runs.
        Status = RuntimeStatus.Starting;

        logger.LogInformation("Starting the EM2S Runtime...");

        try
        {
            // Both checks are inside the try, so a failure here marks the runtime Faulted and
            // rethrows instead of leaving it at Starting.
            licenseInfoProvider.CheckLicense(logger, moduleService, options);

            em2sSqlDatabase.CheckComponentsDatabaseVersion();

            // Minimal mode skips all version handling, and ToggleRunningStateAsync then gives
            // modules a DummyEntityStore instead of the registered store.
            if (runtimeConfiguration.Mode == RuntimeMode.Minimal)
            {
                await ToggleRunningStateAsync();

                logger.LogInformation("EM2S Runtime started in minimal mode");
                return;
            }

            // The maintenance flag wins over version creation and application, and modules get no
            // ready or start calls on this path.
            if (runtimeConfiguration.EnableMaintenanceState)
            {
                ToggleMaintenanceState();

                logger.LogInformation("EM2S Runtime started");
                return;
            }

            // This call does not throw: on an exception it returns a result with WasCreated false,
            // and it is null only if CreateValidInitialVersion returns null.
            InitialVersionCreationResult? initialVersionCreationResult = TryCreateValidInitialVersion();

            // A null result skips this block, because null compared with false is false. A result
            // that was not created but has no errors also falls through and goes on to apply the
            // latest closed version.
            if ((initialVersionCreationResult?.WasCreated == false) && initialVersionCreationResult.HasErrors)
            {
                logger.LogWarning("The initial version cannot be closed and started because it contains validation errors");

                foreach (ObjectValidationError error in initialVersionCreationResult.Errors)
                {
                    logger.LogWarning(error.Message is null ? "" : error.Message);
                }

                // Errors for each object are logged with the object's name and id, so each failing
                // object can be identified.
                foreach (ObjectValidationResults objectInError in initialVersionCreationResult.ObjectsInErrors)
                {
                    foreach (ObjectValidationError error in objectInError.Errors)
                    {
                        logger.LogWarning($"Object: {objectInError.ObjectName} ({objectInError.ObjectId}) => {error.Message}");
                    }
                }

                ToggleMaintenanceState();

                logger.LogInformation("EM2S Runtime started");
                return;
            }

            // The version manager comes from the execution application, not from the host service
            // provider.
            var runtimeManager = executionApplication.GetService<IRuntimeVersionManager>();

            // This is null when applying the version throws, and the check below then chooses
            // maintenance.
            ConfigurationVersionValidationResults? latestClosedVersionValidationResults = await TryApplyLatestClosedVersionAsync(
                runtimeManager);

            // Only a non-null result with HasErrors false starts the modules. For example, an
            // apply that throws gives null; null?.HasErrors is null, null == false is false, so
            // maintenance is chosen.
            if (latestClosedVersionValidationResults?.HasErrors == false)
            {
                await ToggleRunningStateAsync();
            }
            else
            {
                ToggleMaintenanceState();
            }

            logger.LogInformation("EM2S Runtime started");
        }
        catch (Exception ex)
        {
            // Faulted is set and the exception rethrown, so the hosted service that called this
            // sees the failure.
            logger.LogError(ex, "An error occurred while starting the EM2S Runtime");
            Status = RuntimeStatus.Faulted;
            throw;
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Status = RuntimeStatus.Stopping;

        logger.LogInformation("Stopping the EM2S Runtime...");

        try
        {
            int? currentVersion = runtimeCurrentVersionManager.GetCurrentVersion();
            // The faulted store is the default, so every module still gets a store when the
            // version or store lookup fails.
            IEntityStore entityStore = RuntimeEntityStore.FaultedEntityStore;
            if (currentVersion.HasValue)
            {
                try
                {
                    // Only InvalidOperationException is tolerated here; any other exception
                    // reaches the outer catch and marks the runtime Faulted.
                    entityStore = runtimeEntityStoreManager.GetEntityStore(currentVersion.Value);
                }
                catch (InvalidOperationException ex)
                {
                    logger.LogWarning(ex, "Cannot retrieve current entity store when shutting down application");
                }
            }
            else
            {
                logger.LogWarning("Cannot retrieve current version identifier when shutting down application");
            }
            // Modules shut down in the order of registeredModules.Modules, and a failure in one is
            // logged without skipping the rest.
            foreach (IRuntimeModule runtimeModule in registeredModules.Modules)
            {
                try
                {
                    runtimeModule.ApplicationShutdown(new ApplicationShutdownContext(entityStore, serviceProvider));
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Module \"" + runtimeModule.GetType().Name + "\" does not stop properly");
                }
            }

            (configurationApplication as IDisposable)?.Dispose();
            (executionApplication as IDisposable)?.Dispose();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while stopping the EM2S Runtime");
            Status = RuntimeStatus.Faulted;
            throw;
        }

        // Stopped is set only if the module shutdowns and both disposals finish without an
        // exception reaching the outer catch.
        logger.LogInformation("EM2S Runtime stopped");

        Status = RuntimeStatus.Stopped;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Both explicit interface members forward to the internal methods, so callers through the
    /// interface and in this assembly share one path.
    /// </summary>
    void IEm2sRuntimeInternal.ResetMaintenanceState()
    {
        ResetMaintenanceState();
    }

    void IEm2sRuntimeInternal.ToggleMaintenanceState()
    {
        ToggleMaintenanceState();
    }

    internal void ResetMaintenanceState()
    {
        // This leaves maintenance only; any other status, such as Stopped or Faulted, stays as it
        // is, and no module is notified.
        if (Status == RuntimeStatus.Maintenance)
        {
            Status = RuntimeStatus.Operational;
        }
    }

    internal void ToggleMaintenanceState()
    {
        // The status is overwritten unconditionally, so an Operational runtime also drops into
        // maintenance.
        Status = RuntimeStatus.Maintenance;
        logger.LogWarning("EM2S Runtime is in maintenance mode");
    }

    private async Task ToggleRunningStateAsync()
    {
        // There are two passes: every module is told the configuration application is ready before
        // any module gets RuntimeStartedAsync, and those start calls run one after another.
        foreach (IRuntimeModule runtimeModule in registeredModules.Modules)
        {
            runtimeModule.ConfigurationApplicationReady(new ConfigurationApplicationStartedContext(configurationApplication));
        }

        // Outside minimal mode the registered IEntityStore is used, and a missing registration is
        // not checked here because of the null-forgiving operator.
        IEntityStore entityStore = runtimeConfiguration.Mode is RuntimeMode.Minimal
            ? new DummyEntityStore(serviceProvider)
            : serviceProvider.GetService<IEntityStore>()!;

        foreach (IRuntimeModule runtimeModule in registeredModules.Modules)
        {
            await runtimeModule.RuntimeStartedAsync(new RuntimeStartedContext(entityStore, serviceProvider));
        }

        // Operational is set only after every module's start call completes; an exception from a
        // module goes to StartAsync's catch and sets Faulted.
        Status = RuntimeStatus.Operational;
    }

    /// <summary>
    /// This empty store for minimal mode reports not loaded and has no entities. It rejects
    /// AddEntity and Load, returns null for Simulation, ExecutionRepository and
    /// TimeSeriesDependencyGraph, and resolves services only from the host provider.
    /// </summary>
    internal class DummyEntityStore : IEntityStore
    {
        private readonly IServiceProvider serviceProvider;

        public DummyEntityStore(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public bool IsLoaded => false;

        public Simulation Simulation => null!;

        public IReadOnlyEntitiesCollection Entities => new ReadOnlyEntitiesCollection(Array.Empty<EntityBase>());

        public IExecutionRepository ExecutionRepository => null!;

        public ITimeSeriesDependencyGraph TimeSeriesDependencyGraph => null!;

        public void AddEntity(EntityBase entity)
        {
            throw new NotSupportedException();
        }

        public EntityBase GetEntityById(Guid id)
        {
            return this.GetEntity(id);
        }

        public IReadOnlyList<EntityBase> GetEntities(Type type)
        {
            return new List<EntityBase>();
        }

        public void Load(Simulation simulation, EntityStoreLoadOptions options)
        {
            throw new NotSupportedException();
        }

        public object? TryGetService(Type serviceType)
        {
            return serviceProvider.GetService(serviceType);
        }
    }

    /// <summary>
    /// Turns any failure into null so startup falls back to maintenance instead of faulting;
    /// progress goes to this logger at the LoggerProgress default level, Debug.
    /// </summary>
    private async Task<ConfigurationVersionValidationResults?> TryApplyLatestClosedVersionAsync(IRuntimeVersionManager runtimeManager)
    {
        try
        {
            return await runtimeManager.ApplyLatestClosedVersionAsync(new LoggerProgress(logger));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while applying the latest closed version");
            return null;
        }
    }

    /// <summary>
    /// Turns any exception into a not-created result, so StartAsync decides between maintenance and
    /// going on instead of faulting.
    /// </summary>
    private InitialVersionCreationResult? TryCreateValidInitialVersion()
    {
        try
        {
            return configurationApplication.CreateValidInitialVersion();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while creation valid initial version");

            return new InitialVersionCreationResult { WasCreated = false };
        }
    }
}
