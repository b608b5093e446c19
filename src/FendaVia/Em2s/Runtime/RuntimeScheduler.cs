/*
 * Keeps task definitions keyed by unique id, together with their live instances, and creates
 * instances on demand through Run, from started triggers, or at startup through ScheduleTasks.
 * Requests from the runnable Run overload, from trigger contexts and from startup scheduling all
 * go through QueueTask. For a definition that disallows concurrency, QueueTask folds a new request
 * into the running instance as one pending rerun context instead of creating a second instance.
 * When an instance ends, OnEndTaskInstance consumes that pending context, fires the completion
 * callback on the thread pool, schedules delayed removal, and raises NoMoreTaskScheduledOnVersion
 * once the version has no running instance. The instances dictionary is the state these paths
 * share, so AddInstance must run for an instance before OnEndTaskInstance does.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Runtime;

public sealed class RuntimeScheduler : IRuntimeScheduler, IScheduler, IDisposable
{
    private readonly ILogger<RuntimeScheduler> logger;
    private readonly IServiceProvider serviceProvider;
    private readonly ConcurrentDictionary<Guid, TaskDefinition> tasks;
    /// <summary>
    /// Maps each registered live instance to its execution record, which holds at most one pending
    /// rerun context.
    /// </summary>
    private readonly ConcurrentDictionary<ITaskInstance, TaskInstanceExecution> instances;
    private readonly IList<ISchedulerReportingExecutionProgress> progressIndicators;
    private readonly SchedulerOptions schedulerOptions;
    private readonly ILicenseInfoProvider licenseInfoProvider;

    private string currentActivity;
    private bool isDisposed;

    /// <summary>
    /// Source of instance ids, advanced with Interlocked.Increment in QueueTask and wrapped back to
    /// zero near Int32.MaxValue.
    /// </summary>
    private int taskAutoIncrementIndex;

    public RuntimeScheduler(ILogger<RuntimeScheduler> logger, IOptions<SchedulerOptions> schedulerOptions, IServiceProvider serviceProvider, ILicenseInfoProvider licenseInfoProvider)
    {
        this.logger = logger;
        this.serviceProvider = serviceProvider;
        // A null options wrapper or null Value falls back to default options, so
        // DelayBeforeRemovingEndedTask is one minute.
        this.schedulerOptions = schedulerOptions?.Value ?? new SchedulerOptions();
        this.progressIndicators = new List<ISchedulerReportingExecutionProgress>();
        this.instances = new ConcurrentDictionary<ITaskInstance, TaskInstanceExecution>();
        this.currentActivity = String.Empty;
        this.tasks = new ConcurrentDictionary<Guid, TaskDefinition>();
        this.licenseInfoProvider = licenseInfoProvider;
    }

    /// <summary>
    /// Same as the main constructor, plus one optional progress subscriber; a null subscriber is
    /// skipped rather than stored.
    /// </summary>
    public RuntimeScheduler(ILogger<RuntimeScheduler> logger, IOptions<SchedulerOptions> schedulerOptions, IServiceProvider serviceProvider, ILicenseInfoProvider licenseInfoProvider, ISchedulerReportingExecutionProgress schedulerProgress)
        : this(logger, schedulerOptions, serviceProvider, licenseInfoProvider)
    {
        if (schedulerProgress != null)
        {
            this.progressIndicators.Add(schedulerProgress);
        }
    }

    internal event EventHandler<int> NoMoreTaskScheduledOnVersion;

    /// <summary>
    /// The explicit interface event forwards to the internal event, so interface subscribers and
    /// internal raisers share one invocation list.
    /// </summary>
    event EventHandler<int> IRuntimeScheduler.NoMoreTaskScheduledOnVersion
    {
        add { this.NoMoreTaskScheduledOnVersion += value; }
        remove { this.NoMoreTaskScheduledOnVersion -= value; }
    }

    bool IRuntimeScheduler.IsIdle
    {
        get
        {
            this.CheckObjectState();
            // Ended instances stay in their definition until the delayed RemoveInstance runs, so
            // the scheduler reports idle only after DelayBeforeRemovingEndedTask has passed since
            // the last instance ended.
            return this.tasks.Values.All(task => task.Instances.Count == 0);
        }
    }

    string IRuntimeScheduler.CurrentActivity
    {
        get
        {
            this.CheckObjectState();
            return this.currentActivity;
        }
    }

    public void Dispose()
    {
        if (this.isDisposed)
        {
            return;
        }

        this.isDisposed = true;

        // Triggers are stopped first so no new instance is queued while existing ones are being
        // canceled.
        foreach (TaskDefinition task in this.tasks.Values)
        {
            foreach (var taskTrigger in task.Triggers)
                taskTrigger.Stop();

            // Every instance of the task is canceled before any wait starts, so the instances wind
            // down in parallel instead of one after another.
            foreach (ITaskInstance instance in task.Instances)
            {
                instance.Cancel();
            }

            foreach (ITaskInstance instance in task.Instances)
            {
                instance.Wait(TimeSpan.MaxValue, false);
            }

            task.ClearTriggers();
            task.Dispose();
        }
    }

    public IReadOnlyList<TaskDefinition> FindTasks(TaskCriteria criteria)
    {
        ValidationHelper.IsNotNull(criteria, nameof(criteria));

        this.CheckObjectState();

        // Copies the values into an array, so callers get a snapshot that later registrations or
        // removals do not change.
        return this.tasks.Values.ToArray();
    }

    public ITaskInstance Run(LocalizableString name, ITaskWorkflow workflow, ManualTaskOptions options)
    {
        // Uses the execution context from the scheduler's own provider and a factory that ignores
        // its argument and returns the same workflow object each time.
        return RuntimeSchedulerExtensions.Run(this, this.serviceProvider.GetRequiredService<IExecutionContext>(), name, _ => workflow, options);
    }

    public ITaskInstance Run(IExecutionContext executionContext, LocalizableString name, ITaskWorkflowFactory workFlowFactory, RunnableTaskOptions options)
    {
        ValidationHelper.IsNotNull(name, nameof(name));
        ValidationHelper.IsNotNull(workFlowFactory, nameof(workFlowFactory));
        ValidationHelper.IsNotNull(options, nameof(options));

        this.CheckObjectState();

        // Options are frozen before UniqueId is read, so the id used as the dictionary key cannot
        // change afterwards.
        options.Freeze();

        if (options.UniqueId == Guid.Empty)
        {
            throw new ArgumentException("You have to define an unique id on your RunnableTaskOptions");
        }

        // If a definition with this id already exists it is reused, and the name, factory and
        // options of this call are ignored; new runnable definitions get no triggers.
        TaskDefinition task = this.tasks.GetOrAdd(options.UniqueId, _ =>
            new TaskDefinition(this, name, workFlowFactory, executionContext.ServiceProvider, options, Array.Empty<TaskTrigger>(), options.UniqueId));

        return this.QueueTask(executionContext, task);
    }

    public ITaskInstance Wait(int id, TimeSpan timeout)
    {
        ValidationHelper.IsValidId(id, nameof(id));
        ValidationHelper.IsGreaterThan(timeout, TimeSpan.Zero);

        this.CheckObjectState();

        // SingleOrDefault throws InvalidOperationException if more than one instance across all
        // tasks carries the id.
        ITaskInstance instance = this.tasks.Values
            .SelectMany(task => task.Instances)
            .SingleOrDefault(t => t.Id == id);

        // Null is also returned once an ended instance has been removed after
        // DelayBeforeRemovingEndedTask.
        if (instance == null)
        {
            // Instance could have been destroyed
            return default;
        }

        instance.Wait(timeout, false);

        return instance;
    }

    [Obsolete(
        "Do not use IScheduler.NotifyEvent() feature. Developers have to manage by themself the communication with the ITaskWorkflow instance execution")]
    public void NotifyEvent(ISchedulerEvent @event)
    {
        ValidationHelper.IsNotNull(@event, nameof(@event));

        this.CheckObjectState();
    }

    bool IRuntimeScheduler.HasRunningTaskOnVersion(int versionId)
    {
        return ((IRuntimeScheduler)this).NumberOfRunningTaskOnVersion(versionId) > 0;
    }

    int IRuntimeScheduler.NumberOfRunningTaskOnVersion(int versionId)
    {
        // Only instances in Running status count, so queued or ended instances of the same version
        // are ignored.
        return this.tasks
                   .SelectMany(t => t.Value.Instances)
                   .Where(i => i.ExecutionContext.Simulation.VersionId == versionId &&
                               i.Status == TaskInstanceStatus.Running)
                   .Count();
    }

    /// <summary>
    /// Stops and clears every trigger but keeps definitions and their instances, so running work
    /// continues and only new trigger-driven runs stop.
    /// </summary>
    void IRuntimeScheduler.StopTriggersOfTasks()
    {
        foreach (var task in this.tasks.Values)
        {
            foreach (var taskTrigger in task.Triggers)
                taskTrigger.Stop();

            task.ClearTriggers();
        }
    }

    void IScheduler.NotifyState(Action<ITaskInstance> notifyAction, ITaskInstance taskInstance)
    {
        if (notifyAction != null)
        {
            // The callback runs on the thread pool and the caller does not wait for it; exceptions
            // are logged and never reach the caller.
            Task.Run(() =>
            {
                try
                {
                    notifyAction.Invoke(taskInstance);
                }
                catch (Exception e)
                {
                    this.logger.LogError(e, e.Message);
                }
            });
        }
    }

    void IScheduler.OnEndTaskInstance(ITaskInstance instance)
    {
        ValidationHelper.IsNotNull(instance, nameof(instance));

        this.logger.LogDebug("Task '{TaskName}' (ID={TaskUniqueId}) ended with status {TaskStatus}. Duration = {DurationInMs} ms", instance.Task.Name,
            instance.Task.UniqueId, instance.Status, instance.Duration?.TotalMilliseconds);

        if (instance.Status == TaskInstanceStatus.Failed)
        {
            this.logger.LogError("Task '{TaskName}' failed", instance.Task.Name);
        }

        if (instance.Status == TaskInstanceStatus.Canceled)
        {
            this.logger.LogWarning("Task '{TaskName}' was canceled", instance.Task.Name);
        }

        // The indexer throws KeyNotFoundException if the instance was never registered through
        // AddInstance.
        TaskInstanceExecution taskExecution = this.instances[instance];
        this.instances.TryRemove(instance, out _);

        // A rerun request that QueueTask folded into this instance while it ran is queued now,
        // using the context of the latest request.
        if (taskExecution.NextExecutionContext != null)
        {
            this.QueueTask(taskExecution.NextExecutionContext, instance.Task);
        }

        ((IScheduler)this).NotifyState(instance?.Task?.Options?.OnCompletedAction, instance);

        // Removal is not awaited; the instance stays visible to Wait and IsIdle for the configured
        // delay.
        this.RemoveInstance(instance);

        int taskVersionId = instance.ExecutionContext.Simulation.VersionId;
        // The event is raised only when no instance of the ended instance's version is still in
        // Running status.
        if (!((IRuntimeScheduler)this).HasRunningTaskOnVersion(taskVersionId))
        {
            this.NoMoreTaskScheduledOnVersion?.Invoke(this, taskVersionId);
        }
    }

    void IScheduler.AddInstance(ITaskInstance instance)
    {
        ValidationHelper.IsNotNull(instance, nameof(instance));

        this.instances.TryAdd(instance, new TaskInstanceExecution());
    }

    void IRuntimeScheduler.ScheduleTasks(IExecutionContext executionContext, ScheduledTasksConfiguration configuration)
    {
        this.CheckObjectState();

        this.logger.LogInformation("Start scheduling {TasksCount} tasks...", configuration.ScheduledTasks.Count);

        foreach (ScheduledTaskDefinition taskDefinition in configuration.ScheduledTasks)
        {
            this.logger.LogDebug("Registering task {TaskName} registered (ID={UniqueId})", taskDefinition.Name, taskDefinition.Options.UniqueId);

            // Validation happens per task inside the loop, so when a later task is invalid the
            // earlier ones are already registered and their triggers started.
            if (taskDefinition.WorkflowFactory == null)
            {
                throw new InvalidOperationException(
                    $"The task {taskDefinition.Name} has no WorkflowFactory defined. The task must be registered with a factory that returns a task workflow");
            }

            Guid taskId = taskDefinition.Options.UniqueId;

            if (taskId == Guid.Empty)
            {
                throw new Exception($"You have to define an unique id on your task definition : {taskDefinition.Name}");
            }

            // A definition with a known id is updated in place rather than replaced, so its
            // existing instances stay attached to it.
            if (!this.tasks.TryGetValue(taskId, out TaskDefinition task))
            {
                this.tasks[taskId] = task = new TaskDefinition(this, taskDefinition.Name, taskDefinition.WorkflowFactory,
                    executionContext.ServiceProvider, taskDefinition.Options, taskDefinition.Options.Triggers, taskId);
            }
            else
            {
                task.UpdateOptions(taskDefinition);
            }

            foreach (TaskTrigger taskTrigger in task.Triggers)
            {
                this.logger.LogDebug("Task {TaskName} : Starting trigger {TriggerType}", task.Name, taskTrigger.GetType().Name);
                // Each trigger gets its own context bound to this scheduler, the startup execution
                // context and the task, so trigger fires call back into QueueTask.
                taskTrigger.Start(new TaskTriggerContext(this, executionContext, task));
            }

            // Only scheduled options can request a startup run; other option types, or a null
            // flag, count as false.
            if (((task.Options as ScheduledTaskOptions)?.RunImmediatelyAfterStartup) ?? false)
            {
                this.QueueTask(executionContext, task);
            }

            this.logger.LogDebug("Task {TaskName} registered (ID={UniqueId})", task.Name, task.UniqueId);
        }

        // The event bus is resolved from a fresh scope of the scheduler's provider, and that scope
        // is disposed when the method returns.
        using var scope = serviceProvider.CreateScope();
        var eventBus = scope.ServiceProvider.GetRequiredService<IEventBus>();
        // SchedulerStarted is published only after every task in the configuration has been
        // registered, and the method blocks until publishing finishes.
        AsyncHelper.RunSynchronously(() => eventBus.PublishAsync(new SchedulerStarted()));

        this.logger.LogInformation("{TasksCount} tasks scheduled", configuration.ScheduledTasks.Count);
    }

    void IRuntimeScheduler.SubscribeExecutionProgress(ISchedulerReportingExecutionProgress progress)
    {
        ValidationHelper.IsNotNull(progress, nameof(progress));

        this.progressIndicators.Add(progress);
    }

    void IRuntimeScheduler.UnsubscribeExecutionProgress(ISchedulerReportingExecutionProgress progress)
    {
        ValidationHelper.IsNotNull(progress, nameof(progress));

        this.progressIndicators.Remove(progress);
    }

    internal void ScheduleTasks(IExecutionContext executionContext, ScheduledTasksConfiguration configuration)
    {
        ((IRuntimeScheduler)this).ScheduleTasks(executionContext, configuration);
    }

    internal void ReportExecutionProgress(SchedulerExecutionProgress executionProgress)
    {
        ValidationHelper.IsNotNull(executionProgress, nameof(executionProgress));

        // The activity shown by CurrentActivity is whatever the latest report carried; QueueTask
        // reports the queued task's name.
        this.currentActivity = executionProgress.Activity;
        progressIndicators.ForEach(p => p.ReportExecutionProgress(executionProgress));
    }

    internal ITaskInstance QueueTask(IExecutionContext context, TaskDefinition definition)
    {
        ValidationHelper.IsNotNull(definition, nameof(definition));

        // An expired license returns an unregistered placeholder instance that reuses the current
        // index without incrementing it.
        if (this.licenseInfoProvider.Status == LicenseStatus.Expired)
        {
            // We do not want to put in the queue if the license is expired.
            // Let Execution Context initialization raise an exception instead
            return new LicenseExpiredTaskInstance(context, definition, this.taskAutoIncrementIndex);
        }

        if (!definition.Options.AllowConcurrentExecutionInternal)
        {
            // Another instance of the task is running
            ITaskInstance runningInstance = this.instances.Keys
                                                .Where(i => i.Task == definition)
                                                .SingleOrDefault(i => i.Status == TaskInstanceStatus.Running);

            if (runningInstance != null)
            {
                // At most one rerun is pending per running instance: a newer request replaces an
                // older one, and the older one is dropped.
                var taskExecution = instances[runningInstance];
                if (taskExecution.NextExecutionContext != null)
                {
                    int oldVersionId = taskExecution.NextExecutionContext.Simulation.VersionId;
                    // The dropped context will never run, so if its version has no running
                    // instance the version is reported as finished here.
                    if (!((IRuntimeScheduler)this).HasRunningTaskOnVersion(oldVersionId))
                    {
                        this.NoMoreTaskScheduledOnVersion?.Invoke(this, oldVersionId);
                    }
                }

                taskExecution.NextExecutionContext = context;
                // The caller gets the running instance back, not a new one, so all folded requests
                // share its id.
                return runningInstance;
            }
        }

        // Wraps before overflow: at Int32.MaxValue - 1 the index resets to 0 and the next id is 1.
        if (this.taskAutoIncrementIndex > Int32.MaxValue - 2)
        {
            this.taskAutoIncrementIndex = 0;
        }

        int id = Interlocked.Increment(ref this.taskAutoIncrementIndex);

        // The creation time is taken in UTC.
        ITaskInstance instance = definition.CreateInstance(context, id, DateTime.UtcNow);
        this.ReportExecutionProgress(new SchedulerExecutionProgress(definition.Name));

        return instance;
    }

    private void CheckObjectState()
    {
        if (this.isDisposed)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
    }

    private async void RemoveInstance(ITaskInstance instance)
    {
        // Waits the configured delay (one minute by default) so finished instances can still be
        // found by Wait and FindTasks for a while.
        await Task.Delay(schedulerOptions.DelayBeforeRemovingEndedTask);

        instance.Task.RemoveInstance(instance);

        // Tasks started through Run are one-off: once their last instance is removed the definition
        // is removed and disposed.
        if (instance.Task.Options is RunnableTaskOptions && instance.Task.Instances.Count == 0)
        {
            // The task can't be used anymore.
            this.tasks.TryRemove(instance.Task.UniqueId, out _);

            instance.Task.Dispose();
        }
    }

    /// <summary>
    /// Per-instance slot filled by QueueTask when a non-concurrent task is requested while running,
    /// and read by OnEndTaskInstance to start the follow-up run.
    /// </summary>
    internal sealed class TaskInstanceExecution
    {
        public IExecutionContext NextExecutionContext { get; set; }
    }

    /// <summary>
    /// Given to each started trigger; service lookups go to the execution context captured at
    /// ScheduleTasks time.
    /// </summary>
    private class TaskTriggerContext : ITaskTriggerContext, IEm2sServiceProvider
    {
        private readonly RuntimeScheduler runtimeScheduler;
        private readonly IExecutionContext executionContext;

        public TaskTriggerContext(RuntimeScheduler runtimeScheduler, IExecutionContext executionContext, TaskDefinition task)
        {
            this.runtimeScheduler = runtimeScheduler;
            this.executionContext = executionContext;
            this.Task = task;
        }

        public object TryGetService(Type serviceType)
        {
            return this.executionContext.TryGetService(serviceType);
        }

        public TaskDefinition Task { get; }

        /// <summary>
        /// The task is queued before the next-run notice is published; with no date, nothing is
        /// published.
        /// </summary>
        public void QueueTask(DateTime? nextScheduleDate = default)
        {
            this.runtimeScheduler.QueueTask(this.executionContext, this.Task);

            if (nextScheduleDate != null)
            {
                // The scope comes from the execution context's scope factory rather than the
                // scheduler's root provider, and it is disposed at the end of the block.
                using var scope = this.executionContext.GetService<IServiceScopeFactory>().CreateScope();
                AsyncHelper.RunSynchronously(() => scope.ServiceProvider.GetRequiredService<IEventBus>()
                     .PublishAsync(new TaskScheduled(this.Task, nextScheduleDate.Value)));
            }
        }
    }
}

public class SchedulerOptions
{
    /// <summary>
    /// A zero delay removes ended instances as soon as the delay task completes.
    /// </summary>
    public TimeSpan DelayBeforeRemovingEndedTask { get; set; } = TimeSpan.FromMinutes(1);
}
