/*
 * The work of one task, run synchronously by a task instance with its task execution context.
 */
namespace FendaVia.Em2s.Execution;

public interface ITaskWorkflow
{
    void Execute(ITaskExecutionContext context);
}
