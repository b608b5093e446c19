namespace FendaVia.Em2s.Execution;

/// <summary>
/// A task known to the scheduler, with its options, its triggers and the instances that are
/// running or recently ended.
/// </summary>
public sealed class TaskDefinition : IDisposable
{
    private readonly IScheduler scheduler;
    private readonly List<TaskInstance> instances = new();
    private ITaskWorkflowFactory workflowFactory;
    private TaskTrigger[] triggers;
    private TaskInstance? lastInstance;
    private bool isDisposed;

    /// <summary>
    /// The service provider is not kept: each instance creates its workflow from the service
    /// provider of its own execution context, since a scheduled task outlives the version it was
    /// first registered on.
    /// </summary>
    internal TaskDefinition(IScheduler scheduler, LocalizableString name, ITaskWorkflowFactory workflowFactory, IServiceProvider serviceProvider,
        TaskOptions options, IEnumerable<TaskTrigger> triggers, Guid uniqueId)
    {
        ValidationHelper.IsNotNull(scheduler, nameof(scheduler));
        ValidationHelper.IsNotNull(name, nameof(name));
        ValidationHelper.IsNotNull(workflowFactory, nameof(workflowFactory));
        ValidationHelper.IsNotNull(options, nameof(options));
        ValidationHelper.AllItemsAreNotNull(triggers, nameof(triggers));

        this.scheduler = scheduler;
        this.workflowFactory = workflowFactory;
        this.triggers = triggers.ToArray();
        Name = name;
        Options = options;
        UniqueId = uniqueId;
    }

    public LocalizableString Name { get; }

    public Guid UniqueId { get; }

    public TaskOptions Options { get; private set; }

    public IEnumerable<TaskTrigger> Triggers => triggers;

    /// <summary>
    /// The workflow of the latest instance; null until an instance has created it.
    /// </summary>
    public ITaskWorkflow? Workflow
    {
        get
        {
            lock (instances)
            {
                return lastInstance?.Workflow;
            }
        }
    }

    public IReadOnlyCollection<ITaskInstance> Instances
    {
        get
        {
            lock (instances)
            {
                return instances.ToArray();
            }
        }
    }

    internal void ClearTriggers()
    {
        triggers = [];
    }

    /// <summary>
    /// Takes the options, triggers and factory of a new registration of the same task, whose
    /// factory the caller has checked. The previous triggers are stopped; the caller starts the
    /// new ones.
    /// </summary>
    internal void UpdateOptions(ScheduledTaskDefinition definition)
    {
        ValidationHelper.IsNotNull(definition, nameof(definition));

        foreach (TaskTrigger trigger in triggers)
        {
            trigger.Stop();
        }

        triggers = definition.Options.Triggers.ToArray();
        Options = definition.Options;
        workflowFactory = definition.WorkflowFactory!;
    }

    /// <summary>
    /// Registers the instance with the scheduler, then starts it on the thread pool. The
    /// instance is Running when this returns.
    /// </summary>
    internal ITaskInstance CreateInstance(IExecutionContext executionContext, int id, DateTime creationTime)
    {
        ValidationHelper.IsNotNull(executionContext, nameof(executionContext));
        ObjectDisposedException.ThrowIf(isDisposed, this);

        var instance = new TaskInstance(scheduler, this, workflowFactory, executionContext, id);

        lock (instances)
        {
            instances.Add(instance);
            lastInstance = instance;
        }

        scheduler.AddInstance(instance);
        instance.Start();

        return instance;
    }

    internal void RemoveInstance(ITaskInstance instance)
    {
        ValidationHelper.IsNotNull(instance, nameof(instance));

        lock (instances)
        {
            instances.Remove((TaskInstance)instance);
        }
    }

    /// <summary>
    /// The task cannot create instances anymore.
    /// </summary>
    public void Dispose()
    {
        isDisposed = true;
    }
}
