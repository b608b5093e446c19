/*
 * Runs one task's workflow on a thread pool thread. Start queues Execute, which builds the
 * workflow from the execution context's service provider and runs it. Execute then records the
 * duration and end status, tells the scheduler, and only after that completes the task that Wait
 * blocks on. Cancellation is cooperative, through a token the workflow sees in its
 * TaskExecutionContext. A captured failure can be rethrown to waiters with its original stack
 * trace.
 */
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using FendaVia.Em2s.Runtime;
using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// One run of a task's workflow on the thread pool.
/// </summary>
internal sealed class TaskInstance : ITaskInstance
{
    private readonly IScheduler scheduler;
    private readonly ITaskWorkflowFactory workflowFactory;
    private readonly CancellationTokenSource cancellation = new();
    /// <summary>
    /// Continuations run asynchronously, so completing this task in Execute does not run waiters'
    /// code on the instance's thread.
    /// </summary>
    private readonly TaskCompletionSource ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Volatile because Execute writes it on a pool thread while other threads read Status. It
    /// stays Running until Execute ends.
    /// </summary>
    private volatile TaskInstanceStatus status = TaskInstanceStatus.Running;
    private ExceptionDispatchInfo? failure;

    public TaskInstance(IScheduler scheduler, TaskDefinition task, ITaskWorkflowFactory workflowFactory, IExecutionContext executionContext, int id)
    {
        this.scheduler = scheduler;
        this.workflowFactory = workflowFactory;
        Task = task;
        ExecutionContext = executionContext;
        Id = id;
    }

    public int Id { get; }

    public TaskInstanceStatus Status => status;

    public TaskDefinition Task { get; }

    public TimeSpan? Duration { get; private set; }

    public IExecutionContext ExecutionContext { get; }

    public ITaskWorkflow? Workflow { get; private set; }

    public void Cancel()
    {
        // This only requests cancellation. A workflow that ignores the token runs to its end and
        // finishes Succeeded.
        cancellation.Cancel();
    }

    public bool Wait(TimeSpan timeout, bool rethrowFailure)
    {
        // Task.Wait rejects timeouts over Int32.MaxValue milliseconds, so MaxValue is mapped to an
        // infinite wait.
        bool hasEnded = ended.Task.Wait(timeout == TimeSpan.MaxValue ? Timeout.InfiniteTimeSpan : timeout);

        if (hasEnded && rethrowFailure)
        {
            // failure is set before the ended task completes, so it is visible here. A succeeded
            // or canceled instance has no failure and nothing is thrown.
            failure?.Throw();
        }

        return hasEnded;
    }

    internal void Start()
    {
        System.Threading.Tasks.Task.Run(Execute);
    }

    private void Execute()
    {
        var stopwatch = Stopwatch.StartNew();
        TaskInstanceStatus endStatus;

        try
        {
            // A cancel that arrives before the run starts ends it as Canceled without creating the
            // workflow.
            cancellation.Token.ThrowIfCancellationRequested();

            Workflow = workflowFactory(ExecutionContext.ServiceProvider);
            Workflow.Execute(new TaskExecutionContext(this));
            endStatus = TaskInstanceStatus.Succeeded;
        }
        catch (OperationCanceledException)
        {
            // Any OperationCanceledException counts as Canceled, whether or not it came from this
            // instance's token.
            endStatus = TaskInstanceStatus.Canceled;
        }
        catch (Exception exception)
        {
            failure = ExceptionDispatchInfo.Capture(exception);
            endStatus = TaskInstanceStatus.Failed;
        }

        // Duration is written before the volatile status write, so a reader that sees the end
        // status also sees the duration.
        Duration = stopwatch.Elapsed;
        status = endStatus;

        try
        {
            scheduler.OnEndTaskInstance(this);
        }
        finally
        {
            // Waiters are released only after the scheduler has handled the end, so a run that was
            // postponed behind this one has been queued by then.
            ended.SetResult();
        }
    }

    private sealed class TaskExecutionContext(TaskInstance instance) : ITaskExecutionContext
    {
        /// <summary>
        /// The workflow's progress goes to the log, under the task's name and instance id.
        /// </summary>
        public IProgress Progress { get; } = instance.ExecutionContext.TryGetService(typeof(ILogger<TaskInstance>)) is ILogger logger
            ? new LoggerProgress(logger, $"Task '{instance.Task.Name}' ({instance.Id})", LogLevel.Information)
            : FendaVia.Em2s.Progress.None;

        public CancellationToken CancellationToken => instance.cancellation.Token;

        public IEntityStore EntityStore => instance.ExecutionContext.EntityStore;

        public ITimeService TimeService => instance.ExecutionContext.TimeService;

        public IExecutionContext ExecutionContext => instance.ExecutionContext;

        public object? TryGetService(Type serviceType)
        {
            // Service lookups go to the instance's execution context, the same provider the
            // workflow was created from.
            return instance.ExecutionContext.TryGetService(serviceType);
        }
    }
}
