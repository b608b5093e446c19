/*
 * Drives RuntimeScheduler directly, without a host, through a service provider that holds only an
 * execution context and an event bus that records what is published. Tests either run work as
 * one-off manual runs or schedule task definitions whose triggers the test fires by hand. Before
 * calling the scheduler, they change the licence status and the removal delay on shared fakes.
 * Instances are awaited by reference, or for a follow-up run by the next instance id, which the
 * tests take to be the previous id plus one.
 */
using System.Collections.Concurrent;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Bus;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Em2s.Tests.Scheduler;

public sealed class RuntimeSchedulerTests : IDisposable
{
    private static readonly LocalizableString Name = LocalizableString.FromString("task");

    private readonly FakeLicenseInfoProvider license = new();
    private readonly RecordingEventBus bus = new();
    /// <summary>
    /// Handed to the scheduler through Options.Create, so a test that sets
    /// DelayBeforeRemovingEndedTask before its first run changes how the scheduler behaves.
    /// </summary>
    private readonly SchedulerOptions schedulerOptions = new();
    /// <summary>
    /// Schedule gives this unique id to every definition, so scheduling twice targets the same
    /// task.
    /// </summary>
    private readonly Guid taskId = Guid.NewGuid();
    private readonly ServiceProvider provider;
    private readonly TestExecutionContext executionContext;
    private readonly RuntimeScheduler scheduler;

    public RuntimeSchedulerTests()
    {
        var services = new ServiceCollection();
        // The factory runs on first resolution, after the constructor has assigned
        // executionContext below, so the null-forgiving read sees the assigned context.
        services.AddSingleton<IExecutionContext>(_ => executionContext!);
        services.AddSingleton<IEventBus>(bus);
        provider = services.BuildServiceProvider();
        // Version 1; other tests build contexts for versions 2 and 3 on the same provider.
        executionContext = new TestExecutionContext(provider, 1);
        scheduler = new RuntimeScheduler(NullLogger<RuntimeScheduler>.Instance, Options.Create(schedulerOptions), provider, license);
    }

    public void Dispose()
    {
        scheduler.Dispose();
    }

    [Fact]
    public void RunExecutesTheWorkflowAndEndsSucceeded()
    {
        var executed = false;

        ITaskInstance instance = scheduler.Run(Name, new Workflow(_ => executed = true), new ManualTaskOptions());

        // The second argument asks Wait to rethrow a workflow failure, as the next test shows, so
        // returning true here also shows the workflow did not throw.
        Assert.True(instance.Wait(TimeSpan.MaxValue, true));
        Assert.True(executed);
        Assert.Equal(TaskInstanceStatus.Succeeded, instance.Status);
        Assert.NotNull(instance.Duration);
    }

    [Fact]
    public void FailingWorkflowEndsFailedAndWaitCanRethrow()
    {
        ITaskInstance instance = scheduler.Run(Name, new Workflow(_ => throw new InvalidOperationException("boom")), new ManualTaskOptions());

        // The workflow's own exception type comes out of Wait, not a wrapper.
        Assert.Throws<InvalidOperationException>(() => instance.Wait(TimeSpan.MaxValue, true));
        Assert.Equal(TaskInstanceStatus.Failed, instance.Status);
    }

    [Fact]
    public void RequestsForARunningTaskAreCoalescedIntoOneLaterRun()
    {
        using var gate = new ManualResetEventSlim();
        var runs = 0;
        var options = new ManualTaskOptions();
        ITaskWorkflowFactory factory = _ => new Workflow(context =>
        {
            Interlocked.Increment(ref runs);
            gate.Wait();
        });

        // The first request starts running and blocks on the gate. The second and third requests
        // arrive while it runs, so both get the running instance back and together cause one extra
        // run, not two.
        ITaskInstance first = scheduler.Run(executionContext, Name, factory, options);
        ITaskInstance second = scheduler.Run(executionContext, Name, factory, options);
        ITaskInstance third = scheduler.Run(executionContext, Name, factory, options);
        gate.Set();
        first.Wait(TimeSpan.MaxValue, true);

        Assert.Same(first, second);
        Assert.Same(first, third);
        // The postponed run was queued when the first one ended.
        ITaskInstance next = scheduler.Wait(first.Id + 1, TimeSpan.FromSeconds(10));
        Assert.Equal(TaskInstanceStatus.Succeeded, next.Status);
        // One run for the first request plus one for the two coalesced requests.
        Assert.Equal(2, runs);
    }

    [Fact]
    public void RunDefinitionIsKeptWhileALaterInstanceRunsOnIt()
    {
        schedulerOptions.DelayBeforeRemovingEndedTask = TimeSpan.FromMilliseconds(50);
        using var gate = new ManualResetEventSlim();
        var runs = 0;
        var options = new ManualTaskOptions();
        ITaskWorkflowFactory factory = _ => new Workflow(_ =>
        {
            if (Interlocked.Increment(ref runs) > 1)
            {
                gate.Wait();
            }
        });

        // The first run ends at once, because only later runs wait on the gate.
        ITaskInstance first = scheduler.Run(executionContext, Name, factory, options);
        first.Wait(TimeSpan.MaxValue, true);
        // The second run blocks, which keeps the definition busy while the ended first instance is
        // removed after the 50 ms delay.
        ITaskInstance second = scheduler.Run(executionContext, Name, factory, options);
        Assert.True(SpinWait.SpinUntil(() => !second.Task.Instances.Contains(first), TimeSpan.FromSeconds(30)));
        // The result is not asserted; the pause only lets the removal delay pass again before the
        // next check.
        SpinWait.SpinUntil(() => scheduler.FindTasks(new TaskCriteria()).Count == 0, TimeSpan.FromMilliseconds(200));

        // The request is still coalesced into the running second instance, so the definition was
        // kept even though its earlier instance was removed.
        Assert.Same(second, scheduler.Run(executionContext, Name, factory, options));
        gate.Set();
        Assert.True(second.Wait(TimeSpan.MaxValue, true));
    }

    [Fact]
    public void RunWithAnExpiredLicenceDoesNotRunTheWorkflow()
    {
        license.Status = LicenseStatus.Expired;
        var executed = false;

        ITaskInstance instance = scheduler.Run(Name, new Workflow(_ => executed = true), new ManualTaskOptions());

        // With an expired licence, Run returns a LicenseExpiredTaskInstance that has already
        // ended: a zero timeout is enough for Wait, and its status is Canceled rather than Failed.
        Assert.IsType<LicenseExpiredTaskInstance>(instance);
        Assert.True(instance.Wait(TimeSpan.Zero, true));
        Assert.Equal(TaskInstanceStatus.Canceled, instance.Status);
        Assert.False(executed);
    }

    [Fact]
    public void CancelEndsARunningWorkflowCanceled()
    {
        using var started = new ManualResetEventSlim();

        ITaskInstance instance = scheduler.Run(Name, new Workflow(context =>
        {
            started.Set();
            // Blocks until Cancel signals the token, then throws OperationCanceledException, which
            // ends the instance as Canceled rather than Failed.
            context.CancellationToken.WaitHandle.WaitOne();
            context.CancellationToken.ThrowIfCancellationRequested();
        }), new ManualTaskOptions());
        // Cancel is called only once the workflow is running, so the test covers cancelling a
        // running workflow.
        started.Wait();
        instance.Cancel();

        Assert.True(instance.Wait(TimeSpan.MaxValue, true));
        Assert.Equal(TaskInstanceStatus.Canceled, instance.Status);
    }

    [Fact]
    public void ScheduledTaskRunsAtStartupAndWhenItsTriggerFires()
    {
        var runs = 0;
        var trigger = new ManualTrigger();

        // RunImmediatelyAfterStartup makes ScheduleTasks start one instance straight away, and the
        // trigger's Start hands over the context the test later uses to fire it.
        TaskDefinition task = Schedule(new ScheduledTaskOptions { RunImmediatelyAfterStartup = true, Triggers = { trigger } },
            () => Interlocked.Increment(ref runs));
        ITaskInstance startup = task.Instances.Single();
        Assert.True(startup.Wait(TimeSpan.MaxValue, true));
        // At this point the bus holds only the SchedulerStarted message.
        Assert.IsType<SchedulerStarted>(Assert.Single(bus.Messages));

        DateTime next = DateTime.UtcNow.AddHours(1);
        // A time an hour ahead still leads to a run now; that time appears only in the
        // TaskScheduled message, which is the last one published.
        trigger.Context!.QueueTask(next);

        Assert.Equal(TaskInstanceStatus.Succeeded, scheduler.Wait(startup.Id + 1, TimeSpan.FromSeconds(30)).Status);
        Assert.Equal(2, runs);
        Assert.Equal(new TaskScheduled(task, next), bus.Messages.Last());
    }

    [Fact]
    public void StoppedTriggersAreReplacedWhenTheTaskIsScheduledOnANewVersion()
    {
        var oldTrigger = new ManualTrigger();
        var newTrigger = new ManualTrigger();
        var newWorkflowRan = false;
        var version2 = new TestExecutionContext(provider, 2);

        TaskDefinition task = Schedule(new ScheduledTaskOptions { Triggers = { oldTrigger } }, () => { });
        ((IRuntimeScheduler)scheduler).StopTriggersOfTasks();
        Assert.Null(oldTrigger.Context);
        Assert.Empty(task.Triggers);

        // Scheduling the same unique id on version 2 reuses the existing definition and starts the
        // new trigger, and the run that trigger queues uses the new workflow and version 2's
        // context.
        Assert.Same(task, Schedule(new ScheduledTaskOptions { Triggers = { newTrigger } }, () => newWorkflowRan = true, version2));
        newTrigger.Context!.QueueTask();

        ITaskInstance instance = task.Instances.Single();
        Assert.True(instance.Wait(TimeSpan.MaxValue, true));
        Assert.Same(version2, instance.ExecutionContext);
        Assert.True(newWorkflowRan);
    }

    [Fact]
    public void EndedInstancesAreRemovedAfterTheDelayAndRunTasksWithThem()
    {
        schedulerOptions.DelayBeforeRemovingEndedTask = TimeSpan.FromMilliseconds(50);

        // After the delay, the manual task loses both its instance and its definition, while the
        // scheduled definition stays with no instances.
        scheduler.Run(Name, new Workflow(_ => { }), new ManualTaskOptions());
        TaskDefinition scheduled = Schedule(new ScheduledTaskOptions { RunImmediatelyAfterStartup = true }, () => { });

        Assert.True(SpinWait.SpinUntil(() => scheduler.FindTasks(new TaskCriteria()).SequenceEqual([scheduled]) && scheduled.Instances.Count == 0,
            TimeSpan.FromSeconds(30)));
        // With no instances left, the scheduler reports itself idle.
        Assert.True(((IRuntimeScheduler)scheduler).IsIdle);
    }

    [Fact]
    public void ScheduledTasksAreNotQueuedWhenTheLicenceIsExpired()
    {
        license.Status = LicenseStatus.Expired;
        var trigger = new ManualTrigger();
        var executed = false;

        TaskDefinition task = Schedule(new ScheduledTaskOptions { RunImmediatelyAfterStartup = true, Triggers = { trigger } }, () => executed = true);
        // Neither the startup run nor the trigger creates an instance while the licence is
        // expired.
        trigger.Context!.QueueTask();

        Assert.Empty(task.Instances);
        Assert.False(executed);
    }

    [Fact]
    public void RunningTasksAreCountedPerVersionAndFreedVersionsAnnounced()
    {
        using var gate = new ManualResetEventSlim();
        var freed = new ConcurrentQueue<int>();
        IRuntimeScheduler runtimeScheduler = scheduler;
        // Raised with a version id each time that version no longer has a task to run, whether its
        // run ended or its postponed request was replaced.
        runtimeScheduler.NoMoreTaskScheduledOnVersion += (_, versionId) => freed.Enqueue(versionId);
        var options = new ManualTaskOptions();
        ITaskWorkflowFactory factory = _ => new Workflow(_ => gate.Wait());

        // Version 1 runs and blocks on the gate; the request on version 2 is postponed, then
        // replaced by the one on version 3.
        ITaskInstance first = scheduler.Run(executionContext, Name, factory, options);
        scheduler.Run(new TestExecutionContext(provider, 2), Name, factory, options);
        scheduler.Run(new TestExecutionContext(provider, 3), Name, factory, options);

        // Only the running instance on version 1 is counted.
        Assert.Equal(1, runtimeScheduler.NumberOfRunningTaskOnVersion(1));
        Assert.False(runtimeScheduler.HasRunningTaskOnVersion(2));
        // The postponed request on version 2 was replaced by the one on version 3.
        Assert.Equal([2], freed);
        gate.Set();
        first.Wait(TimeSpan.MaxValue, true);
        // Waits for the postponed version 3 run, which starts once the first one ends.
        scheduler.Wait(first.Id + 1, TimeSpan.FromSeconds(30));

        // The ids are sorted before comparing, because version 2 was announced before versions 1
        // and 3.
        Assert.Equal([1, 2, 3], freed.Order());
        Assert.False(runtimeScheduler.HasRunningTaskOnVersion(3));
    }

    /// <summary>
    /// Schedules one definition with the shared taskId on the given context (version 1 if none is
    /// given) and returns the scheduler's TaskDefinition for it, whose instances the tests then
    /// watch.
    /// </summary>
    private TaskDefinition Schedule(ScheduledTaskOptions options, Action work, IExecutionContext? context = null)
    {
        var definition = new ScheduledTaskDefinition(Name, _ => new Workflow(_ => work()), options.WithUniqueId(taskId));
        scheduler.ScheduleTasks(context ?? executionContext, new ScheduledTasksConfiguration([definition]));

        return scheduler.FindTasks(new TaskCriteria()).Single(task => task.UniqueId == taskId);
    }

    /// <summary>
    /// Does nothing by itself: Start stores the context so a test can queue runs through it, and
    /// Stop clears it so a test can see the trigger was stopped.
    /// </summary>
    private sealed class ManualTrigger : TaskTrigger
    {
        public ITaskTriggerContext? Context { get; private set; }

        public override void Start(ITaskTriggerContext context)
        {
            Context = context;
        }

        public override void Stop()
        {
            Context = null;
        }
    }

    /// <summary>
    /// Keeps every published message in a concurrent queue and completes each publish at once, so
    /// the test can read messages while runs publish.
    /// </summary>
    private sealed class RecordingEventBus : IEventBus
    {
        private readonly ConcurrentQueue<object> messages = new();

        public IEnumerable<object> Messages => messages;

        public Task PublishAsync<T>(T message, CancellationToken cancellationToken = default)
        {
            messages.Enqueue(message!);

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Turns a delegate into an ITaskWorkflow so each test can supply its work inline.
    /// </summary>
    private sealed class Workflow(Action<ITaskExecutionContext> execute) : ITaskWorkflow
    {
        public void Execute(ITaskExecutionContext context)
        {
            execute(context);
        }
    }

    /// <summary>
    /// Status starts as Checked and a test can set it to Expired; License throws, so any read of it
    /// would fail the test.
    /// </summary>
    private sealed class FakeLicenseInfoProvider : ILicenseInfoProvider
    {
        public LicenseStatus Status { get; set; } = LicenseStatus.Checked;

        public FendaVia.Em2s.Licensing.License License => throw new NotSupportedException();
    }
}
