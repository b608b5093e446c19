/*
 * Drives a simulation through load, start and stop, and publishes each change through
 * ExecutionStateChanged while keeping the last published state. LoadSimulation builds the entity
 * store and marks its version as current. Start creates an execution context, records
 * currentRunningVersionId, loads versioned services and schedules tasks. Stop clears that id and
 * releases the version scope when no task still runs on it. Otherwise the scheduler's
 * NoMoreTaskScheduledOnVersion handler releases the scope later, once the last task on that
 * non-running version ends. Start needs a loaded store, and neither Load nor Start is accepted
 * while running or in minimal mode.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Identity.Common;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.VersionScope;
using System.Diagnostics;

namespace FendaVia.Em2s.Runtime;

internal class RuntimeExecutionManager : IExecutionManager
{
    private readonly IExecutionApplication application;
    private readonly ExecutionApplicationConfiguration applicationConfiguration;
    private readonly IRuntimeEntityStoreManager entityStoreManager;
    private readonly IRuntimeExecutionContextManager executionContextManager;
    private readonly ILogger<RuntimeExecutionManager> logger;
    /// <summary>
    /// Resolved with TryGetService, so it may be null; each use goes through a null-conditional
    /// call.
    /// </summary>
    private readonly IExecutionManagerLogger? operationLogger;
    private readonly IExecutionApplicationModuleManager moduleManager;
    private readonly IExecutionApplicationServiceManager serviceManager;
    private readonly IRuntimeVersionedServiceManager versionedServiceManager;
    /// <summary>
    /// LoadSimulation reads this with a null check, while Start dereferences it with the
    /// null-forgiving operator.
    /// </summary>
    private readonly IOptions<ExecutionOptions>? executionOptions;
    private readonly IRuntimeCurrentVersionManager runtimeCurrentVersionManager;
    private readonly IRuntimeScopeDisposer runtimeScopeDisposer;
    private readonly IRuntimeScheduler scheduler;
    private readonly ILicenseInfoProvider? licenseInfoProvider;
    
    /// <summary>
    /// Read once at construction; RuntimeMode.Minimal makes LoadSimulation and Start throw before
    /// doing any work.
    /// </summary>
    private readonly RuntimeMode mode;
    
    private bool isDisposed;
    /// <summary>
    /// The state last passed to OnExecutionStateChanged. It starts as the nothing-loaded state, and
    /// ExecutionStateProgressReport updates its Progress in place.
    /// </summary>
    private ExecutionStateInfo executionState;
    /// <summary>
    /// Registered with the scheduler only between the subscribe step in Start and the cleanup in
    /// Stop or in Start's failure path; it is null outside that window.
    /// </summary>
    private SchedulerReportingExecutionProgress? executionProgress;

    /// <summary>
    /// Non-null only while a version is started. IsStarted derives from it, and the scheduler
    /// handler uses it to spare the running version's scope.
    /// </summary>
    private int? currentRunningVersionId;

    public RuntimeExecutionManager(
        IExecutionApplication application,
        ExecutionApplicationConfiguration applicationConfiguration,
        IRuntimeEntityStoreManager entityStoreManager,
        IRuntimeExecutionContextManager executionContextManager,
        IExecutionApplicationModuleManager moduleManager,
        IRuntimeScopeDisposer runtimeScopeDisposer,
        IRuntimeCurrentVersionManager runtimeCurrentVersionManager,
        IRuntimeScheduler scheduler,
        IExecutionApplicationServiceManager serviceManager,
        IRuntimeVersionedServiceManager versionedServiceManager,
        ILogger<RuntimeExecutionManager> logger)
    {
        this.application = application;
        this.applicationConfiguration = applicationConfiguration;
        this.entityStoreManager = entityStoreManager;
        this.executionContextManager = executionContextManager;
        this.moduleManager = moduleManager;
        this.runtimeScopeDisposer = runtimeScopeDisposer;
        this.runtimeCurrentVersionManager = runtimeCurrentVersionManager;
        this.serviceManager = serviceManager;
        this.versionedServiceManager = versionedServiceManager;
        this.logger = logger;
        executionState = ExecutionStateInfo.CreateNothingLoadedState();
        operationLogger = application.TryGetService<IExecutionManagerLogger>();
        this.scheduler = scheduler;
        // For example, if version 3 is running and version 2's last task finishes, version 2's
        // scope is disposed. An event for version 3 is ignored until Stop or a failed Start clears
        // the id.
        this.scheduler.NoMoreTaskScheduledOnVersion += (_, versionId) =>
        {
            // The scheduler is asked again about running tasks, so a scope is not disposed while a
            // task on that version is still active.
            if (versionId != currentRunningVersionId && !this.scheduler.HasRunningTaskOnVersion(versionId))
            {
                this.runtimeScopeDisposer.DisposeScope(versionId);
            }
        };
        executionOptions = application.GetService<IOptions<ExecutionOptions>>();
        licenseInfoProvider = application.GetService<ILicenseInfoProvider>();
        mode = application.GetRuntimeMode();
    }

    /// <summary>
    /// Dispose(false) returns at once, so the finalizer releases nothing.
    /// </summary>
    ~RuntimeExecutionManager() => Dispose(false);

    public event EventHandler<ExecutionStateChangedEventArgs>? ExecutionStateChanged;

    public IExecutionApplication Application
    {
        get
        {
            CheckObjectState();

            return application;
        }
    }

    public ExecutionStateInfo ExecutionState
    {
        get
        {
            CheckObjectState();

            return executionState;
        }
    }

    public IExecutionContext? CurrentContext
    {
        get
        {
            CheckObjectState();

            // Resolved from the application on every read rather than cached, so it reflects
            // whatever context the application currently provides.
            return application.GetService<IExecutionContext>();
        }
    }

    public IEntityStore? EntityStore
    {
        get
        {
            CheckObjectState();

            return application.GetService<IEntityStore>();
        }
    }

    public bool IsStarted => currentRunningVersionId != null;

    public void LoadSimulation(Simulation simulation, SimulationLoadOptions options)
    {
        ValidationHelper.IsNotNull(simulation, nameof(simulation));
        ValidationHelper.IsNotNull(options, nameof(options));
        
        CheckObjectState();

        if (mode == RuntimeMode.Minimal)
        {
            throw new NotSupportedInMinimalModeException("You cannot load simulation when application is running in minimal mode");
        }
        
        if (IsStarted)
        {
            throw new InvalidOperationException(ExecutionResources.SimulationCurrentlyRunning);
        }

        logger.LogInformation("Loading simulation '{SimulationName}' (Id: {SimulationId}, ConfigurationVersionId: {ConfigurationVersionId})",
            simulation.Name, simulation.Id, simulation.VersionId);

        var stopwatch = Stopwatch.StartNew();

        // Loading is published before any work. The catch resets to the nothing-loaded state and
        // rethrows, so a failed load does not leave Loading or Loaded published.
        OnExecutionStateChanged(new ExecutionStateInfo(simulation, Execution.ExecutionState.Loading));

        try
        {
            OnLoading(simulation);
            operationLogger?.LogOperation(ExecutionSimulationOperationType.Load, simulation);

            logger.LogInformation(ExecutionResources.ExecutionManagerLoadingEntityStore);

            // The composite progress sends each report both to the manager's own state, through
            // ExecutionStateProgressReport, and to the caller's options.Progress.
            var entityStoreLoadOptions = new EntityStoreLoadOptions
            {
                Progress = new CompositeProgress(new ExecutionStateProgressReport(this), options.Progress),
                ForceInvalidConfigurationVersion = options.ForceInvalidConfigurationVersion
            };

            var entityStore = entityStoreManager.CreateEntityStore(simulation, entityStoreLoadOptions);
            
            runtimeCurrentVersionManager.SetCurrentVersion(simulation.VersionId);
            
            // Singleton checks run only for versions above 1. For version 2, each singleton type
            // must have exactly one entity; zero or two entities throw, and the catch then resets
            // the state.
            if (simulation.VersionId > 1)
            {
                foreach (var singletonEntityType in applicationConfiguration.SingletonEntityTypes)
                {
                    if (entityStore.Entities.OfType<EntityBase>(singletonEntityType).ToList().Count != 1)
                    {
                        throw new InvalidOperationException(
                            StringHelper.FormatCurrentCulture(
                                ExecutionResources.UnableToLoadSingletonEntityType,
                                singletonEntityType.Name));
                    }
                }
            }

            // A missing options object or an option that is not true skips the fill.
            if (executionOptions?.Value.AlwaysFillExecutionPersistable == true)
            {
                entityStore.ExecutionRepository.Fill(entityStore.Entities);
            }
            
            // Services receive the loaded context before modules do. Loaded is published only
            // after both have returned without throwing.
            var context = new ExecutionApplicationLoadedContext(application, simulation);
            serviceManager.Loaded(context);
            moduleManager.Loaded(context);

            OnExecutionStateChanged(new ExecutionStateInfo(simulation, Execution.ExecutionState.Loaded));

            OnLoaded(simulation);
        }
        catch
        {
            OnExecutionStateChanged(ExecutionStateInfo.CreateNothingLoadedState());
            throw;
        }

        // Reached only on success, because the catch rethrows.
        stopwatch.Stop();
        
        logger.LogInformation(
            "Simulation '{SimulationName}' loaded in {DurationInMs} ms (Id: {SimulationId}, Configuration Version: {ConfigurationVersionId})",
            simulation.Name, stopwatch.ElapsedMilliseconds, simulation.Id, simulation.VersionId);
    }

    public void Start()
    {
        CheckObjectState();

        if (mode == RuntimeMode.Minimal)
        {
            throw new NotSupportedInMinimalModeException("You cannot start version when application is running in minimal mode");
        }
        
        // The null-forgiving operator assumes the application always provides an entity store.
        // IsLoaded then decides whether a simulation is present.
        var entityStore = EntityStore;
        if (!entityStore!.IsLoaded)
        {
            throw new InvalidOperationException(ExecutionResources.NoSimulationLoaded);
        }

        if (IsStarted)
        {
            throw new InvalidOperationException(ExecutionResources.SimulationCurrentlyRunning);
        }

        var simulation = entityStore.Simulation!;
        logger.LogInformation("Starting simulation '{SimulationName}'. (Id: {SimulationId})", simulation.Name, simulation.Id);

        var stopwatch = Stopwatch.StartNew();
        OnExecutionStateChanged(new ExecutionStateInfo(simulation, Execution.ExecutionState.Starting));

        try
        {
            OnStarting();

            // The context is handed to services and then modules in Starting. Its ScheduledTasks
            // collection, read after both calls, is what gets scheduled below.
            var startingContext = new ExecutionApplicationStartingContext(application, simulation);
            serviceManager.Starting(startingContext);
            moduleManager.Starting(startingContext);

            operationLogger?.LogOperation(ExecutionSimulationOperationType.Start, simulation);

            var context = executionContextManager.CreateExecutionContext(simulation);

            // Set before services load and tasks are scheduled, so the scheduler handler never
            // treats this version as finished while it is starting. From here on IsStarted is
            // true, until a failing step below clears it and releases the scope as Stop does.
            currentRunningVersionId = simulation.VersionId;

            versionedServiceManager.LoadServices(context);

            // While subscribed, each progress report from the scheduler is republished as a
            // Started state through SchedulerReportingExecutionProgress.
            executionProgress = new SchedulerReportingExecutionProgress(this);
            scheduler.SubscribeExecutionProgress(executionProgress);

            // Tasks are scheduled only when the option is explicitly false. If Value is null, the
            // lifted comparison null == false is false, so nothing is scheduled.
            if (executionOptions!.Value?.DisableScheduledTasks == false)
            {
                // An invalid license does not fail the start. The version still starts, only
                // without scheduled tasks.
                if (licenseInfoProvider.IsLicenseValidOrLicenseCheckDisabled())
                {
                    scheduler.ScheduleTasks(context, new ScheduledTasksConfiguration(startingContext.ScheduledTasks));
                }
                else
                {
                    logger.LogInformation("the scheduled tasks are disabled because the license has expired");
                }
            }

            // Started is first published with a SchedulingTasks progress; later scheduler reports
            // replace it through the subscribed progress object.
            OnExecutionStateChanged(new ExecutionStateInfo(simulation, Execution.ExecutionState.Started,
                new SchedulerExecutionProgress(SchedulerResources.SchedulingTasks)));

            OnStarted();

            // Modules get the started notification only after the Started state has been published
            // and OnStarted has run.
            moduleManager.Started(new ExecutionApplicationModuleStartedContext(application, simulation));
            
            stopwatch.Stop();
            logger.LogInformation("Simulation '{SimulationName}' started in {DurationInMs} ms. (Id: {SimulationId})", simulation.Name,
                stopwatch.ElapsedMilliseconds, simulation.Id);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occured while starting simulation '{SimulationName}'. (Id: {SimulationId})", simulation.Name, simulation.Id);
            // Cleanup runs only if the failure happened after currentRunningVersionId was set. It
            // repeats Stop's steps: stop triggers, clear the id, unsubscribe progress, and dispose
            // the scope only when no task runs. Otherwise the scheduler handler disposes the scope
            // later, since the id no longer matches.
            if (currentRunningVersionId != null)
            {
                scheduler.StopTriggersOfTasks();
                currentRunningVersionId = null;
                if (executionProgress != null)
                {
                    scheduler.UnsubscribeExecutionProgress(executionProgress);
                    executionProgress = null;
                }

                if (scheduler.NumberOfRunningTaskOnVersion(simulation.VersionId) == 0)
                {
                    runtimeScopeDisposer.DisposeScope(simulation.VersionId);
                }
            }

            // Stopped is published even when the failure came before the version id was set, for
            // example in a Starting hook.
            OnExecutionStateChanged(new ExecutionStateInfo(simulation, Execution.ExecutionState.Stopped));
            throw;
        }
    }

    public void Stop()
    {
        CheckObjectState();

        if (!IsStarted)
        {
            throw new InvalidOperationException(ExecutionResources.NoSimulationCurrentlyRunning);
        }

        // If the context has no simulation, the finally block still clears the running id and
        // progress subscription, but no state is published and OnStopped is not called.
        var simulation = CurrentContext!.Simulation;

        try
        {
            if (simulation != null)
            {
                logger.LogInformation("Stopping simulation '{SimulationName}'. (Id: {SimulationId})", simulation.Name, simulation.Id);

                // Triggers are stopped before Stopping is published and the closing hooks run.
                scheduler.StopTriggersOfTasks();
                
                OnExecutionStateChanged(new ExecutionStateInfo(simulation, Execution.ExecutionState.Stopping));

                OnStopping();

                operationLogger?.LogOperation(ExecutionSimulationOperationType.Stop, simulation);
            }
        }
        finally
        {
            // Because this runs in finally, the manager leaves the started state even if
            // OnStopping or the operation logger throws.
            currentRunningVersionId = null;
            if (executionProgress != null)
            {
                scheduler.UnsubscribeExecutionProgress(executionProgress);
                executionProgress = null;
            }

            if (simulation != null)
            {
                // With, say, two tasks still running, the scope is kept. The
                // NoMoreTaskScheduledOnVersion handler disposes it once they end, because the
                // version is no longer the running one.
                var runningTaskCount = scheduler.NumberOfRunningTaskOnVersion(simulation.VersionId);
                if (runningTaskCount == 0)
                {
                    logger.LogInformation("No tasks running on version '{SimulationName}' (Id: {SimulationId}). Disposing scope", 
                        simulation.Name, simulation.Id);
                
                    runtimeScopeDisposer.DisposeScope(simulation.VersionId);
                }
                else
                {
                    logger.LogInformation("{NbRunningTasks} tasks running on version '{SimulationName}' (Id: {SimulationId}). Scope was not disposed", 
                        runningTaskCount, simulation.Name, simulation.Id);
                }
                
                OnExecutionStateChanged(new ExecutionStateInfo(simulation, Execution.ExecutionState.Stopped));

                OnStopped();

                logger.LogInformation("The simulation '{SimulationName}' is stopped. (Id: {SimulationId})<", simulation.Name, simulation.Id);
            }
        }
    }

    /// <summary>
    /// isDisposed is set only after Dispose(true) returns, so later calls skip the work, and every
    /// public member guarded by CheckObjectState then throws.
    /// </summary>
    public void Dispose()
    {
        if (!isDisposed)
        {
            Dispose(true);
            isDisposed = true;
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the running version's scope is released here. Scopes of stopped versions that still
    /// have tasks remain left to the scheduler handler.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        if (currentRunningVersionId.HasValue)
        {
            runtimeScopeDisposer.DisposeScope(currentRunningVersionId.Value);
        }
    }

    protected virtual void OnStarted() { }

    protected virtual void OnStarting() { }

    protected virtual void OnStopped() { }

    /// <summary>
    /// The default notifies modules that the application is closing; an override that does not call
    /// the base skips that notification.
    /// </summary>
    protected virtual void OnStopping()
    {
        var context = new ExecutionApplicationClosingContext(Application);
        moduleManager.Closing(context);
    }

    protected virtual void OnLoaded(Simulation simulation) { }

    protected virtual void OnLoading(Simulation simulation) { }

    /// <summary>
    /// The field is updated before the event is raised, so handlers reading ExecutionState see the
    /// new value. Handlers run synchronously on the caller's thread.
    /// </summary>
    private void OnExecutionStateChanged(ExecutionStateInfo executionState)
    {
        this.executionState = executionState;

        ExecutionStateChanged?.Invoke(this, new ExecutionStateChangedEventArgs(executionState));
    }

    private void CheckObjectState()
    {
        if (isDisposed)
        {
            throw ExceptionHelper.CreateObjectDisposed(this);
        }
    }

    /// <summary>
    /// Turns each scheduler progress report into a Started state for the current simulation.
    /// </summary>
    private sealed class SchedulerReportingExecutionProgress : ISchedulerReportingExecutionProgress
    {
        private readonly RuntimeExecutionManager executionManager;

        public SchedulerReportingExecutionProgress(RuntimeExecutionManager executionManager)
        {
            ValidationHelper.IsNotNull(executionManager, nameof(executionManager));

            this.executionManager = executionManager;
        }

        public void ReportExecutionProgress(SchedulerExecutionProgress executionProgress)
        {
            ValidationHelper.IsNotNull(executionProgress, nameof(executionProgress));

            // This relies on CurrentContext having a simulation, which holds while the object is
            // subscribed between Start and Stop.
            executionManager.OnExecutionStateChanged(new ExecutionStateInfo(
                executionManager.CurrentContext!.Simulation!, Execution.ExecutionState.Started, executionProgress));
        }
    }

    /// <summary>
    /// Passed into the entity store load. It forwards progress into the manager's current state,
    /// which during a load is the Loading state.
    /// </summary>
    private sealed class ExecutionStateProgressReport : IProgress
    {
        private readonly RuntimeExecutionManager manager;

        public ExecutionStateProgressReport(RuntimeExecutionManager manager)
        {
            ValidationHelper.IsNotNull(manager, nameof(manager));

            this.manager = manager;
        }

        public void Report(decimal? value, string? operation)
        {
            // The value may be null, and otherwise must lie between 0 and 1.
            ValidationHelper.IsBetween(value, .0m, 1.0m);

            // The Progress of the current state object is updated in place, and that same instance
            // is then republished, so listeners receive the same object again with new progress.
            manager.executionState.Progress.Report(value, operation);
            
            manager.OnExecutionStateChanged(manager.executionState);
        }
    }
}
