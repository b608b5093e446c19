/*
 * Drives the start and stop of the EM2S runtime and tracks its progress in Status. Startup checks
 * the license, seeds configuration versions on an empty database and checks the components
 * database version. It then returns early in maintenance or minimal mode. Only otherwise does it
 * start the configuration version with the default simulation and tell every registered module
 * that the runtime has started. Shutdown notifies every module and passes the real entity store
 * only when the runtime was fully running.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using FendaVia.Em2s.Runtime.License;

namespace Lordetro.Em2s.Application;

internal class StatelessRuntime : IEm2sRuntime
{
    private readonly IConfigurationVersionManager configurationVersionManager;

    private readonly Em2sRuntimeConfiguration em2sRuntimeConfiguration;

    private readonly IEm2sSqlDatabase em2sSqlDatabase;

    private readonly ILicenseInfoProvider licenseInfoProvider;

    private readonly ILogger<StatelessRuntime> logger;

    private readonly IModuleService moduleService;

    private readonly Em2sRuntimeOptions options;

    private readonly RegisteredModules registeredModules;

    private readonly IServiceProvider serviceProvider;

    private readonly ISimulationManager simulationManager;

    private readonly ConfigurationVersionRuntimeService configurationVersionRuntimeService;

    /// <summary>
    /// Moves from Unknown to Starting, then to InMaintenance, Running or Error on start, and then
    /// to Stopping and Stopped on stop.
    /// </summary>
    public RuntimeStatus Status { get; private set; } = RuntimeStatus.Unknown;

    public StatelessRuntime(IConfigurationVersionManager configurationVersionManager, ILicenseInfoProvider licenseInfoProvider, ILogger<StatelessRuntime> logger, IModuleService moduleService, Em2sRuntimeOptions options, IEm2sSqlDatabase em2sSqlDatabase, Em2sRuntimeConfiguration em2sRuntimeConfiguration, ISimulationManager simulationManager, RegisteredModules registeredModules, IServiceProvider serviceProvider, ConfigurationVersionRuntimeService configurationVersionRuntimeService)
    {
        this.configurationVersionManager = configurationVersionManager;
        this.licenseInfoProvider = licenseInfoProvider;
        this.logger = logger;
        this.moduleService = moduleService;
        this.options = options;
        this.em2sSqlDatabase = em2sSqlDatabase;
        this.em2sRuntimeConfiguration = em2sRuntimeConfiguration;
        this.simulationManager = simulationManager;
        this.registeredModules = registeredModules;
        this.serviceProvider = serviceProvider;
        this.configurationVersionRuntimeService = configurationVersionRuntimeService;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        Status = RuntimeStatus.Starting;
        logger.LogInformation("Starting the EM2S Runtime...");
        try
        {
            // These three checks run before any mode test, so maintenance and minimal starts also
            // fail if the license check, the version seeding or the database version check throws.
            licenseInfoProvider.CheckLicense(logger, moduleService, options);
            CreateFirstVersionIfNecessary();
            em2sSqlDatabase.CheckComponentsDatabaseVersion();
            if (em2sRuntimeConfiguration.EnableMaintenanceState)
            {
                Status = RuntimeStatus.InMaintenance;
                logger.LogInformation("EM2S Runtime started (Maintenance Mode)");
                return;
            }

            if (em2sRuntimeConfiguration.Mode == RuntimeMode.MinimalProcessing)
            {
                Status = RuntimeStatus.Running;
                logger.LogInformation("EM2S Runtime started (Minimal Mode)");
                return;
            }

            StartModules();
            // The store is resolved once and shared by every module's RuntimeStartedAsync call;
            // the calls run one after another in registration order.
            var entityStore = em2sRuntimeConfiguration.Mode != RuntimeMode.MinimalProcessing
                ? serviceProvider.GetService<IEntityStore>()
                : new Em2sRuntime.DummyEntityStore(serviceProvider);
            foreach (IRuntimeModule module in registeredModules.Modules)
            {
                await module.RuntimeStartedAsync(new RuntimeStartedContext(entityStore!, serviceProvider));
            }

            Status = RuntimeStatus.Running;
            logger.LogInformation("EM2S Runtime started");
        }
        catch (Exception ex)
        {
            // Any failure is logged as critical and marks Status as Error, and the original
            // exception is rethrown to the host.
            logger.LogCritical(ex, "A critical error occured while starting the runtime");
            Status = RuntimeStatus.Error;
            throw;
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Status is read before it is set to Stopping. Only a runtime that reached Running outside
        // minimal mode hands modules the real entity store. After a maintenance, minimal or failed
        // start, modules get a DummyEntityStore instead.
        var entityStore = Status == RuntimeStatus.Running && em2sRuntimeConfiguration.Mode != RuntimeMode.MinimalProcessing
            ? serviceProvider.GetService<IEntityStore>()
            : new Em2sRuntime.DummyEntityStore(serviceProvider);
        Status = RuntimeStatus.Stopping;
        foreach (IRuntimeModule module in registeredModules.Modules)
        {
            // ApplicationShutdown is synchronous, so the returned task is already complete once
            // the loop ends.
            module.ApplicationShutdown(new ApplicationShutdownContext(entityStore!, serviceProvider));
        }

        Status = RuntimeStatus.Stopped;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Create first version if the configuration database does not contain any versions
    /// </summary>
    private void CreateFirstVersionIfNecessary()
    {
        // Seeding runs only when a query with default criteria returns no versions; any existing
        // version skips it entirely.
        if (configurationVersionManager.Get(new ConfigurationVersionCriteria()).Length == 0)
        {
            var runVersion1 = new ConfigurationVersion("Version 1") { Description = "Initial Version" };
            configurationVersionManager.Create(runVersion1);
            // Version 1 is closed right after it is created, the default simulation is then set
            // for it, and Version 2 is created afterwards, so a fresh database ends with two
            // versions, the first one closed.
            configurationVersionManager.CloseCurrentVersionWithoutValidationAndAutoConfiguration();

            // Create or replace the simulation needed by the entity store for initialization
            simulationManager.UpdateDefault(new DefaultSimulationSettings(runVersion1));

            var computeVersion = new ConfigurationVersion("Version 2");
            configurationVersionManager.Create(computeVersion);
        }
    }

    private void StartModules()
    {
        // The default simulation may be null; it is passed on as is to start the configuration
        // version.
        Simulation? defaultSimulation = simulationManager.GetDefault();
        configurationVersionRuntimeService.StartConfigurationVersion(defaultSimulation);
    }
}
