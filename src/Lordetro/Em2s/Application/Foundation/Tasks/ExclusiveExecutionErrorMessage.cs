/*
 * Builds the text that explains why a pipeline was refused. It names the running conflicting task
 * definition and the pipeline that could not start.
 */
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application.Foundation.Tasks;

public static class ExclusiveExecutionErrorMessage
{
    public static string CannotExecutePipelineWithRunningConflictingPipelineTask(TaskDefinition conflictingTaskDefinition, PipelineTask pipelineToExecute)
    {
        return $"The pipeline task '{conflictingTaskDefinition.Name}' ({conflictingTaskDefinition.UniqueId}) is currently running and cannot be executed concurrently with current pipeline '{pipelineToExecute.Name}' (ID={pipelineToExecute.Id} / Mnemonic={pipelineToExecute.Mnemonic}) task";
    }
}
