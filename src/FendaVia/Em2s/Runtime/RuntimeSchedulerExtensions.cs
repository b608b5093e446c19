/*
 * Provides a Run call that checks the scheduler for null and then passes the unchanged arguments
 * to the scheduler's own Run method.
 */
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime;

public static class RuntimeSchedulerExtensions
{
    public static ITaskInstance Run(this IRuntimeScheduler scheduler, IExecutionContext executionContext, LocalizableString name,
        ITaskWorkflowFactory workflowFactory, RunnableTaskOptions options)
    {
        ValidationHelper.IsNotNull(scheduler, nameof(scheduler));

        return scheduler.Run(executionContext, name, workflowFactory, options);
    }
}
