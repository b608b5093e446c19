using System.ComponentModel.DataAnnotations;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Foundation.Tasks;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Tasks;

/// <summary>
/// Idle and pipeline tasks run on the execution context of the program's host.
/// </summary>
[Collection("Database")]
public class TasksTests
{
    public TasksTests()
    {
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
    }

    [Fact]
    public async Task PipelineRunsItsTasksInOrderAndRefusesToRunBesideAnExclusiveOne()
    {
        await using var app = await StartAsync([], _ => { });
        var executionContext = app.Services.GetRequiredService<IExecutionManager>().CurrentContext!;
        var ran = new List<string>();
        var pipeline = new PipelineTask { Tasks = { new IdleTask { Duration = TimeSpan.FromMilliseconds(20) }, new RecordingTask("failing", ran, fail: true), new RecordingTask("last", ran) } };
        var context = new RecordingContext(executionContext);

        await pipeline.ExecuteAsync(context);

        Assert.Equal(["failing", "last"], ran);
        decimal[] values = context.Reports.Where(r => r.Value.HasValue).Select(r => r.Value!.Value).ToArray();
        Assert.Equal(values.Order(), values);
        Assert.Equal(1m, values[^1]);
        Assert.Contains(context.Reports, r => r.Operation == "failing failed");

        var running = new PipelineTask { Tasks = { new IdleTask { Duration = TimeSpan.FromMinutes(1) } } };
        var exclusive = new PipelineExclusiveSettings();
        exclusive.ExclusivePipelines.Add(running);
        var refused = new PipelineTask { ExclusivitySettings = exclusive, Tasks = { new RecordingTask("refused", ran) } };
        ITaskInstance instance = executionContext.GetService<IRuntimeScheduler>().Run(executionContext, LocalizableString.FromString("Running"), _ => running, new ManualTaskOptions());

        // The instance creates its workflow once it runs on the thread pool.
        SpinWait.SpinUntil(() => instance.Task.Workflow is not null, TimeSpan.FromSeconds(10));

        await Assert.ThrowsAsync<OperationCanceledException>(() => refused.ExecuteAsync(context));
        instance.Cancel();
        Assert.True(instance.Wait(TimeSpan.FromSeconds(10), rethrowFailure: false));
        Assert.Equal(TaskInstanceStatus.Canceled, instance.Status);
        Assert.DoesNotContain("refused", ran);
    }

    [Fact]
    public void PipelineAndIdleTaskValidation()
    {
        Assert.Equal(["Tasks: The task list is empty."], Validate(new PipelineTask()));
        Assert.Equal(["Tasks: The task list contains items that are not tasks."], Validate(new PipelineTask { Tasks = { new NotATask() } }));
        Assert.Equal(["Tasks: A pipeline cannot contain another pipeline."], Validate(new PipelineTask { Tasks = { new PipelineTask() } }));
        var idle = new IdleTask();
        Assert.False(Validator.TryValidateObject(idle, new ValidationContext(idle), null, validateAllProperties: true));
    }

    private static string[] Validate(EntityBase entity)
    {
        var context = new ObjectValidationContext([]);
        entity.Validate(context);

        return context.Errors.Select(error => error.Message ?? string.Empty).ToArray();
    }

    private sealed class RecordingTask(string name, List<string> ran, bool fail = false) : TaskBase
    {
        protected override Task OnExecuteAsync(ITaskExecutionContext context)
        {
            ran.Add(name);

            return fail ? Task.FromException(new InvalidOperationException($"{name} failed")) : Task.CompletedTask;
        }
    }

    private sealed class NotATask : EntityBase
    {
    }

    private sealed class RecordingContext(IExecutionContext executionContext) : ITaskExecutionContext, IProgress
    {
        public List<(decimal? Value, string? Operation)> Reports { get; } = new();

        public IProgress Progress => this;

        public CancellationToken CancellationToken => CancellationToken.None;

        public IEntityStore EntityStore => executionContext.EntityStore;

        public ITimeService TimeService => executionContext.TimeService;

        public IExecutionContext ExecutionContext => executionContext;

        public object? TryGetService(Type serviceType) => executionContext.TryGetService(serviceType);

        public void Report(decimal? value, string? operation)
        {
            Reports.Add((value, operation));
        }
    }
}
