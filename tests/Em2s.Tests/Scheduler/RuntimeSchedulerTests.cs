using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Em2s.Tests.Scheduler;

public sealed class RuntimeSchedulerTests : IDisposable
{
    private static readonly LocalizableString Name = LocalizableString.FromString("task");

    private readonly FakeLicenseInfoProvider license = new();
    private readonly FakeExecutionContext executionContext;
    private readonly RuntimeScheduler scheduler;

    public RuntimeSchedulerTests()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IExecutionContext>(_ => executionContext!);
        ServiceProvider provider = services.BuildServiceProvider();
        executionContext = new FakeExecutionContext(provider);
        scheduler = new RuntimeScheduler(NullLogger<RuntimeScheduler>.Instance, Options.Create(new SchedulerOptions()), provider, license);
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

        Assert.True(instance.Wait(TimeSpan.MaxValue, true));
        Assert.True(executed);
        Assert.Equal(TaskInstanceStatus.Succeeded, instance.Status);
        Assert.NotNull(instance.Duration);
    }

    [Fact]
    public void FailingWorkflowEndsFailedAndWaitCanRethrow()
    {
        ITaskInstance instance = scheduler.Run(Name, new Workflow(_ => throw new InvalidOperationException("boom")), new ManualTaskOptions());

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
        Assert.Equal(2, runs);
    }

    [Fact]
    public void RunWithAnExpiredLicenceDoesNotRunTheWorkflow()
    {
        license.Status = LicenseStatus.Expired;
        var executed = false;

        ITaskInstance instance = scheduler.Run(Name, new Workflow(_ => executed = true), new ManualTaskOptions());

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
            context.CancellationToken.WaitHandle.WaitOne();
            context.CancellationToken.ThrowIfCancellationRequested();
        }), new ManualTaskOptions());
        started.Wait();
        instance.Cancel();

        Assert.True(instance.Wait(TimeSpan.MaxValue, true));
        Assert.Equal(TaskInstanceStatus.Canceled, instance.Status);
    }

    private sealed class Workflow(Action<ITaskExecutionContext> execute) : ITaskWorkflow
    {
        public void Execute(ITaskExecutionContext context)
        {
            execute(context);
        }
    }

    private sealed class FakeLicenseInfoProvider : ILicenseInfoProvider
    {
        public LicenseStatus Status { get; set; } = LicenseStatus.Checked;

        public FendaVia.Em2s.Licensing.License License => throw new NotSupportedException();
    }

    private sealed class FakeExecutionContext(IServiceProvider serviceProvider) : IExecutionContext
    {
        public IServiceProvider ServiceProvider => serviceProvider;

        public Simulation Simulation { get; } = new() { Id = 1, Name = "simulation", VersionId = 1 };

        public IEntityStore EntityStore => throw new NotSupportedException();

        public IExecutionManager ExecutionManager => throw new NotSupportedException();

        public IExecutionApplication Application => throw new NotSupportedException();

        public IExecutionRepository ExecutionRepository => throw new NotSupportedException();

        public IComputeManager ComputeManager => throw new NotSupportedException();

        public IScheduler Scheduler => throw new NotSupportedException();

        public ITimeService TimeService => throw new NotSupportedException();

        public object? TryGetService(Type serviceType)
        {
            return serviceProvider.GetService(serviceType);
        }
    }
}
