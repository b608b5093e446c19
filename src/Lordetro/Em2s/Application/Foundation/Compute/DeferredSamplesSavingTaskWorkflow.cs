/*
 * Runs the deferred samples saving service synchronously inside a task, then reports its single
 * step as done.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application.Foundation.Compute;

internal sealed class DeferredSamplesSavingTaskWorkflow : ITaskWorkflow
{
    public void Execute(ITaskExecutionContext context)
    {
        AsyncHelper.RunSynchronously(() => context.GetService<IDeferredSamplesSavingService>().SaveAsync());
        context.Progress.Report(1, 1);
    }
}
