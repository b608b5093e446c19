/*
 * Runs a configured list of sub-task entities one after another, giving each its own share of the
 * pipeline's progress. Before anything runs, the optional exclusivity settings can refuse the run
 * by throwing. An exception from a sub-task is logged and reported, and the remaining sub-tasks
 * still run. Cancellation is checked before each sub-task and once more after the last. Validation
 * requires a non-empty list that holds only task workflows and no nested pipelines.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Microsoft.Extensions.Logging;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Foundation.Tasks;

[DataContract(Namespace = "http://schemas.lordetro.com/em2s/application/1.0.0")]
[LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.PipelineTask))]
public class PipelineTask : TaskBase
{
    public PipelineTask()
    {
        TasksCollection = new EntityCollection<EntityBase>();
    }

    public Collection<EntityBase> Tasks => TasksCollection.Collection;

    [DataMember(Name = nameof(ExclusivitySettings))]
    [ConfigurationPersistable, LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.ExclusivitySettings))]
    public ExclusivitySettingsBase? ExclusivitySettings { get; set; }

    [DataMember(Name = nameof(Tasks))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.Tasks))]
    EntityCollection<EntityBase> TasksCollection { get; set; }

    protected override async Task OnExecuteAsync(ITaskExecutionContext context)
    {
        var logger = context.GetService<ILogger<PipelineTask>>();
        var runtimeScheduler = context.GetService<IRuntimeScheduler>();
        // With no exclusivity settings the pipeline is never refused.
        var exclusiveExecutionResult = ExclusivitySettings?.CanExecute(new ExclusiveExecutionContext(runtimeScheduler, this)) ?? ExclusiveExecutionResult.Success;
        if (!exclusiveExecutionResult.CanExecute)
        {
            logger.LogWarning("Unable to execute {PipelineName} (ID={PipelineId} / Mnemonic={PipelineMnemonic}) because of exclusivity settings: {ErrorMessage}",
                Name, Id, Mnemonic, exclusiveExecutionResult.ErrorMessage);
            // The refusal is raised as OperationCanceledException and carries the same message as
            // the warning above.
            throw new OperationCanceledException($"Unable to execute {Name} (ID={Id} / Mnemonic={Mnemonic}) because of exclusivity settings: {exclusiveExecutionResult.ErrorMessage}");
        }
        // Each sub-task reports into its own share of the pipeline's progress.
        var progressAggregator = new ProgressAggregator(context.Progress);
        // One sub-progress is created per task before the loop, so sub-task i always reports into
        // sub-progress i.
        var subTaskProgresses = Tasks.Select(_ => progressAggregator.CreateSubProgress()).ToArray();
        for (var index = 0; index < Tasks.Count; index++)
        {
            // Stops before the next sub-task starts. A sub-task that is already running is not
            // interrupted here.
            context.CancellationToken.ThrowIfCancellationRequested();
            var item = Tasks[index];
            var entityDisplayNameLogLine = GetEntityDisplayNameLogLine(item);
            // This cast sits outside TryExecuteTaskAsync, so an entity that is not a workflow
            // makes it throw and aborts the pipeline instead of being logged and skipped.
            var workflow = (ITaskWorkflow) item;
            // With three tasks, the reports go 0/3 and 1/3 around the first task, up to 2/3 and
            // 3/3 around the last.
            context.Progress.Report(index, Tasks.Count, $"Executing task {entityDisplayNameLogLine}");
            // The wrapped context sends the sub-task's progress to its own share, while the token,
            // store, time and services come from the pipeline.
            await TryExecuteTaskAsync(new SubTaskExecutionContext(context, subTaskProgresses[index]), workflow, logger);
            context.Progress.Report(index + 1, Tasks.Count, $"Completed task {entityDisplayNameLogLine}");
        }
        // A cancellation the last sub-task swallowed still cancels the pipeline.
        context.CancellationToken.ThrowIfCancellationRequested();
        context.Progress.Report(1, 1);
    }

    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);
        if (Tasks.Count == 0)
        {
            context.AddPropertyError(() => Tasks, TasksResources.TasksErrorIsEmpty);
        }
        // Checks the entity instances that the sub-task loop later casts to ITaskWorkflow.
        if (TasksCollection.Any(c => c.Instance is not ITaskWorkflow))
        {
            context.AddPropertyError(() => Tasks, TasksResources.TasksErrorContainsInvalidType);
        }
        // Rejects any pipeline nested inside another pipeline.
        if (TasksCollection.Any(c => c.Instance is PipelineTask))
        {
            context.AddPropertyError(() => Tasks, TasksResources.TasksErrorContainsPipeline);
        }
    }

    /// <summary>
    /// Catches every exception, including OperationCanceledException from a sub-task, so a failed
    /// or cancelled sub-task does not stop the loop by itself.
    /// </summary>
    protected virtual async Task TryExecuteTaskAsync(ITaskExecutionContext context, ITaskWorkflow item, ILogger logger)
    {
        try
        {
            // TaskBase sub-tasks go through their async ExecuteAsync. Any other workflow runs
            // synchronously through Execute.
            if (item is TaskBase taskBase)
            {
                await taskBase.ExecuteAsync(context);
            }
            else
            {
                item.Execute(context);
            }
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "Exception when trying to execute task.");
            // The context here is the sub-task's context, so the error text goes to that
            // sub-task's share of progress.
            context.Progress.Report(e.Message);
        }
    }

    static string GetEntityDisplayNameLogLine(IEntityBase entity)
    {
        return $"[{entity.GetType().Name}] {entity.Name} (ID={entity.Id}/ Mnemonic={entity.Mnemonic})";
    }

    /// <summary>
    /// Context passed to each sub-task. Only Progress is replaced; every other member forwards to
    /// the pipeline's context.
    /// </summary>
    private sealed class SubTaskExecutionContext(ITaskExecutionContext pipelineContext, IProgress progress) : ITaskExecutionContext
    {
        public IProgress Progress => progress;

        public CancellationToken CancellationToken => pipelineContext.CancellationToken;

        public IEntityStore EntityStore => pipelineContext.EntityStore;

        public ITimeService TimeService => pipelineContext.TimeService;

        public IExecutionContext ExecutionContext => pipelineContext.ExecutionContext;

        public object? TryGetService(Type serviceType) => pipelineContext.TryGetService(serviceType);
    }
}
