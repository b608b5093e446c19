using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application.Foundation.Tasks;

[DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.PipelineExclusiveSettings))]
public class PipelineExclusiveSettings : ExclusivitySettingsBase
{
    /// <summary>
    /// Starts with an empty collection, which CanExecute treats as no restriction.
    /// </summary>
    public PipelineExclusiveSettings()
    {
        ExclusivePipelinesCollection = new EntityCollection<PipelineTask>();
    }

    public Collection<PipelineTask> ExclusivePipelines => ExclusivePipelinesCollection.Collection;

    [DataMember(Name = nameof(ExclusivePipelines))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.ExclusivePipelines))]
    EntityCollection<PipelineTask> ExclusivePipelinesCollection
    {
        get;
        set;
    }

    /// <summary>
    /// Refuses execution when any listed pipeline has an instance in the Running state; only the
    /// first such definition is reported.
    /// </summary>
    public override ExclusiveExecutionResult CanExecute(ExclusiveExecutionContext context)
    {
        // With no listed pipelines there is nothing to conflict with.
        if (ExclusivePipelines.Count == 0)
        {
            return ExclusiveExecutionResult.Success;
        }

        var allTaskDefinitions = context.RuntimeScheduler.FindTasks(new TaskCriteria());

        // A definition matches when its workflow is one of the listed pipelines and at least one
        // of its instances is running. The executing pipeline's own instance is running while it
        // checks, so a pipeline listing itself is not refused by itself.
        var runningConflictTaskDefinition = allTaskDefinitions.FirstOrDefault(c =>
            c.Workflow != context.ExecutingPipeline
            && ExclusivePipelines.Contains<ITaskWorkflow>(c.Workflow!) && c.Instances.Any(d => d.Status == TaskInstanceStatus.Running));

        if (runningConflictTaskDefinition == null)
        {
            return ExclusiveExecutionResult.Success;
        }

        return new ExclusiveExecutionResult(false, ExclusiveExecutionErrorMessage.CannotExecutePipelineWithRunningConflictingPipelineTask(runningConflictTaskDefinition, context.ExecutingPipeline));
    }
}
