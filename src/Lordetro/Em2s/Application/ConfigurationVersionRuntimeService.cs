/*
 * Switches the running runtime over to a configuration version's simulation. If a version was
 * started before, the modules are told it is closing, scheduler triggers are stopped and the
 * execution manager is stopped. Then the simulation is loaded and marked as the current version,
 * modules get Starting, versioned services are loaded, scheduled tasks are registered when
 * allowed, and modules get Started. The started flag is the only state kept between calls, and it
 * decides whether the teardown step runs.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.VersionScope;
using System.Diagnostics;

namespace Lordetro.Em2s.Application;

internal class ConfigurationVersionRuntimeService
{
    private readonly IOptions<ExecutionOptions> executionOptions;
    private readonly IRuntimeScheduler scheduler;
    private readonly IServiceProvider serviceProvider;
    private readonly IExecutionApplicationModuleManager executionApplicationModuleManager;
    private readonly IRuntimeVersionedServiceManager runtimeVersionedServiceManager;
    private readonly IRuntimeCurrentVersionManager runtimeCurrentVersionManager;
    private readonly ILogger<ConfigurationVersionRuntimeService> logger;
    private readonly FendaVia.Em2s.Runtime.ILicenseInfoProvider licenseInfoProvider;
    private readonly IExecutionManager executionManager;
    /// <summary>
    /// False until the first StartConfigurationVersion reaches its end; once true, every later call
    /// tears the previous version down before loading the next. It is set only near the end, so a
    /// call that throws partway leaves it unchanged.
    /// </summary>
    private bool started;

    public ConfigurationVersionRuntimeService(
        IServiceProvider serviceProvider,
        IOptions<ExecutionOptions> executionOptions,
        IRuntimeScheduler scheduler,
        IExecutionApplicationModuleManager executionApplicationModuleManager,
        IRuntimeVersionedServiceManager runtimeVersionedServiceManager,
        IRuntimeCurrentVersionManager runtimeCurrentVersionManager,
        ILogger<ConfigurationVersionRuntimeService> logger,
        ILicenseInfoProvider licenseInfoProvider,
        IExecutionManager executionManager
        )
    {
        this.serviceProvider = serviceProvider;
        this.executionOptions = executionOptions;
        this.scheduler = scheduler;
        this.executionApplicationModuleManager = executionApplicationModuleManager;
        this.runtimeVersionedServiceManager = runtimeVersionedServiceManager;
        this.runtimeCurrentVersionManager = runtimeCurrentVersionManager;
        this.logger = logger;
        this.licenseInfoProvider = licenseInfoProvider;
        this.executionManager = executionManager;
    }

    public void StartConfigurationVersion(Simulation simulation)
    {
        this.logger.LogInformation("Starting version {VersionId}", simulation.VersionId);
        var sw = Stopwatch.StartNew();
        // The same application instance is passed to the closing, starting and started contexts
        // and to LoadServices within one call.
        var executionApplication = this.serviceProvider.GetRequiredService<IExecutionApplication>();
        ExecutionApplicationStartingContext startingContext;
        ExecutionApplicationModuleStartedContext startedContext;
       

        if (this.started)
        {
            var closingContext = new ExecutionApplicationClosingContext(executionApplication);
            this.executionApplicationModuleManager.Closing(closingContext);
            this.scheduler.StopTriggersOfTasks();
            this.executionManager.Stop();
        }

        this.executionManager.LoadSimulation(simulation);
        this.runtimeCurrentVersionManager.SetCurrentVersion(simulation.VersionId);
        startingContext = new ExecutionApplicationStartingContext(executionApplication, simulation);
        // Modules receive the starting context here. Its ScheduledTasks are read only after this
        // call, so tasks added during Starting are the ones scheduled below.
        this.executionApplicationModuleManager.Starting(startingContext);
        this.runtimeVersionedServiceManager.LoadServices(executionApplication);
        // Scheduling is skipped entirely when the options disable it. Otherwise it also needs a
        // valid license or a disabled license check; an expired license is only logged, not raised
        // as an error, so the version still starts.
        if (!this.executionOptions.Value.DisableScheduledTasks)
        {
            if (this.licenseInfoProvider.IsLicenseValidOrLicenseCheckDisabled())
            {
                // The scheduler gets the execution context resolved at this moment together with
                // the tasks gathered in startingContext.
                this.scheduler.ScheduleTasks(this.serviceProvider.GetRequiredService<IExecutionContext>(), new ScheduledTasksConfiguration(startingContext.ScheduledTasks));
            }
            else
            {
                logger.LogInformation("the scheduled tasks are disabled because the license has expired");
            }
        }

        startedContext = new ExecutionApplicationModuleStartedContext(executionApplication, simulation);
        this.executionManager.Start();
        this.executionApplicationModuleManager.Started(startedContext);
        this.started = true;
        this.executionManager.Start();
        // The reported duration also covers the teardown of the previous version, since the
        // stopwatch starts before it.
        this.logger.LogInformation("Version {VersionId} started in {VersionStartDuration} seconds", simulation.VersionId, sw.Elapsed.TotalSeconds);
    }
}
