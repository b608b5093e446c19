/*
 * Runs pipeline and idle tasks inside a started host, both directly with a recording execution
 * context and through the runtime scheduler. The tests check task order, progress reports, failure
 * handling and pipeline exclusivity. One test saves pipelines as configuration entities, so apply
 * validates them and links their task references to the entity store, then reads the progress the
 * pipeline logs. A logger provider that keeps every formatted message lets the tests read those
 * logs, and the last test checks the validation messages directly.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Services;
using Lordetro.Em2s.Application.Foundation.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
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
        // Empties the tables touched by configuration saves and applies before each test.
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
    }

    [Fact]
    public async Task PipelineRunsItsTasksInOrderAndRefusesToRunBesideAnExclusiveOne()
    {
        await using var app = await StartAsync([], _ => { });
        var executionContext = app.Services.GetRequiredService<IExecutionManager>().CurrentContext!;
        var ran = new List<string>();
        // The idle task reports progress over 20 ms, the failing task faults, and the last task
        // still runs after it.
        var pipeline = new PipelineTask { Tasks = { new IdleTask { Duration = TimeSpan.FromMilliseconds(20) }, new RecordingTask("failing", ran, fail: true), new RecordingTask("last", ran) } };
        var context = new RecordingContext(executionContext);

        await pipeline.ExecuteAsync(context);

        // A failing task does not stop the pipeline: both recording tasks ran.
        Assert.Equal(["failing", "last"], ran);
        decimal[] values = context.Reports.Where(r => r.Value.HasValue).Select(r => r.Value!.Value).ToArray();
        // Progress values never go back down and end at 1.
        Assert.Equal(values.Order(), values);
        Assert.Equal(1m, values[^1]);
        // The failure is reported as an operation that carries the exception's message.
        Assert.Contains(context.Reports, r => r.Operation == "failing failed");

        // Runs for a minute, so it is still running while the refused pipeline is tried.
        var running = new PipelineTask { Tasks = { new IdleTask { Duration = TimeSpan.FromMinutes(1) } } };
        var exclusive = new PipelineExclusiveSettings();
        exclusive.ExclusivePipelines.Add(running);
        // Lists the running pipeline as exclusive, so this pipeline may not start while that one
        // runs.
        var refused = new PipelineTask { ExclusivitySettings = exclusive, Tasks = { new RecordingTask("refused", ran) } };
        ITaskInstance instance = executionContext.GetService<IRuntimeScheduler>().Run(executionContext, LocalizableString.FromString("Running"), _ => running, new ManualTaskOptions());

        // The instance creates its workflow once it runs on the thread pool.
        SpinWait.SpinUntil(() => instance.Task.Workflow is not null, TimeSpan.FromSeconds(10));

        // The refusal comes out as OperationCanceledException, and the refused task never runs.
        await Assert.ThrowsAsync<OperationCanceledException>(() => refused.ExecuteAsync(context));
        instance.Cancel();
        // rethrowFailure is false because a canceled run is the expected end here.
        Assert.True(instance.Wait(TimeSpan.FromSeconds(10), rethrowFailure: false));
        Assert.Equal(TaskInstanceStatus.Canceled, instance.Status);
        Assert.DoesNotContain("refused", ran);
    }

    [Fact]
    public async Task SavedPipelineIsValidatedWithItsTasksAndRunsThemThroughTheScheduler()
    {
        await using var app = await StartAsync([], _ => { });
        var logs = new LogRecorder();
        app.Services.GetRequiredService<ILoggerFactory>().AddProvider(logs);
        var versionManager = app.Services.GetRequiredService<IRuntimeVersionManager>();
        var pipeline = new PipelineTask { Id = Guid.NewGuid(), Name = "Pipeline" };
        Save(app.Services, pipeline);

        // A pipeline with no tasks fails validation, so apply reports one error on that object.
        var refused = await versionManager.ApplyAsync();

        Assert.Equal(["Tasks: The task list is empty."], refused.ObjectsResults.Single().Errors!.Select(e => e.Message));
        // The first idle lasts long enough for the exclusive pipeline to be refused while it runs.
        IdleTask[] idles = [new() { Id = Guid.NewGuid(), Name = "first", Duration = TimeSpan.FromMilliseconds(500) },
                            new() { Id = Guid.NewGuid(), Name = "second", Duration = TimeSpan.FromMilliseconds(20) }];
        pipeline.Tasks.Add(idles[0]);
        pipeline.Tasks.Add(idles[1]);
        var exclusive = new PipelineExclusiveSettings();
        exclusive.ExclusivePipelines.Add(pipeline);
        // Shares the second idle task with the first pipeline and lists that pipeline as
        // exclusive.
        var guarded = new PipelineTask { Id = Guid.NewGuid(), Name = "Guarded", ExclusivitySettings = exclusive, Tasks = { idles[1] } };
        Save(app.Services, [pipeline, guarded, .. idles]);
        // Once they have tasks, both pipelines pass validation.
        Assert.False((await versionManager.ApplyAsync()).HasErrors);
        IExecutionContext context = app.Services.GetRequiredService<IExecutionManager>().CurrentContext!;
        var applied = (PipelineTask)context.EntityStore.GetEntityById(pipeline.Id);
        // After apply, the pipeline's Tasks match the entity store's idle tasks, in order.
        Assert.Equal(idles.Select(idle => context.EntityStore.GetEntityById(idle.Id)), applied.Tasks);
        var scheduler = context.GetService<IRuntimeScheduler>();

        ITaskInstance instance = scheduler.Run(context, LocalizableString.FromString("Pipeline"), _ => applied, new ManualTaskOptions());
        // Waits until the pipeline's workflow exists, so the pipeline is running before the
        // guarded one is started.
        SpinWait.SpinUntil(() => instance.Task.Workflow is not null, TimeSpan.FromSeconds(10));
        ITaskInstance refusedRun = scheduler.Run(context, LocalizableString.FromString("Guarded"), _ => (PipelineTask)context.EntityStore.GetEntityById(guarded.Id), new ManualTaskOptions());

        // The guarded run ends Canceled, and Wait returns true without throwing even though
        // rethrowFailure is set.
        Assert.True(refusedRun.Wait(TimeSpan.FromSeconds(10), rethrowFailure: true));
        Assert.Equal(TaskInstanceStatus.Canceled, refusedRun.Status);
        Assert.True(instance.Wait(TimeSpan.FromSeconds(10), rethrowFailure: true));
        // Pipeline log messages begin with the task name and instance id; cutting off that prefix
        // leaves the report text.
        string prefix = $"Task 'Pipeline' ({instance.Id}) ";
        string[] reports = logs.Messages.Where(m => m.StartsWith(prefix)).Select(m => m[prefix.Length..]).ToArray();
        // Progress goes from 0 to 0.5 over the first idle task and from 0.5 to 1 over the second,
        // so each of the two tasks takes half.
        Assert.Equal(["Executing first 0", "Completed first 0.5", "Executing second 0.5", "Completed second 1"],
                     reports.Select(r => Regex.Match(r, @"^(\w+) task \[IdleTask\] (\w+) .* : (.*)$")).Where(m => m.Success).Select(m => $"{m.Groups[1]} {m.Groups[2]} {m.Groups[3]}"));
        Assert.Equal(2, reports.Count(r => r.StartsWith("Executed Idle Task")));
        // The last message is the final progress value.
        Assert.Equal("1", reports[^1]);
    }

    [Fact]
    public void PipelineAndIdleTaskValidation()
    {
        // Each of the three pipeline rules yields exactly one message on Tasks.
        Assert.Equal(["Tasks: The task list is empty."], Validate(new PipelineTask()));
        Assert.Equal(["Tasks: The task list contains items that are not tasks."], Validate(new PipelineTask { Tasks = { new NotATask() } }));
        Assert.Equal(["Tasks: A pipeline cannot contain another pipeline."], Validate(new PipelineTask { Tasks = { new PipelineTask() } }));
        var idle = new IdleTask();
        // A default IdleTask fails the data annotation checks on its properties.
        Assert.False(Validator.TryValidateObject(idle, new ValidationContext(idle), null, validateAllProperties: true));
    }

    /// <summary>
    /// Runs the entity's own validation and returns the messages, with null messages turned into
    /// empty strings.
    /// </summary>
    private static string[] Validate(EntityBase entity)
    {
        var context = new ObjectValidationContext([]);
        entity.Validate(context);

        return context.Errors.Select(error => error.Message ?? string.Empty).ToArray();
    }

    /// <summary>
    /// Saves into the current version without applying it.
    /// </summary>
    private static void Save(IServiceProvider services, params EntityBase[] entities)
    {
        var configuration = services.GetRequiredService<IConfigurationApplication>();
        using IConfigurationRepository repository = configuration.RepositoriesFactory.CreateConfigurationRepository(configuration.VersionManager.GetCurrent()!);
        repository.Save(entities);
    }

    /// <summary>
    /// Returns itself for every category and keeps each formatted message at every level.
    /// </summary>
    private sealed class LogRecorder : ILoggerProvider, ILogger
    {
        public ConcurrentQueue<string> Messages { get; } = new();

        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            Messages.Enqueue(formatter(state, exception));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Records its name when run; with fail set, it returns a faulted task whose message is the
    /// name followed by "failed".
    /// </summary>
    private sealed class RecordingTask(string name, List<string> ran, bool fail = false) : TaskBase
    {
        protected override Task OnExecuteAsync(ITaskExecutionContext context)
        {
            ran.Add(name);

            return fail ? Task.FromException(new InvalidOperationException($"{name} failed")) : Task.CompletedTask;
        }
    }

    /// <summary>
    /// An entity that is not a task, used to trigger the pipeline rule about items that are not
    /// tasks.
    /// </summary>
    private sealed class NotATask : EntityBase
    {
    }

    /// <summary>
    /// Passes the entity store, time service and service lookups through to a real execution
    /// context, acts as its own progress sink and never cancels.
    /// </summary>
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
