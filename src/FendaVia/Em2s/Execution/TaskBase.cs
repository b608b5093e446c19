namespace FendaVia.Em2s.Execution;

/// <summary>
/// A task configured as an entity: a module saves it in a configuration version, and the
/// scheduler runs it as the workflow of a task instance.
/// </summary>
public abstract class TaskBase : EntityBase, ITaskWorkflow
{
    public Task ExecuteAsync(ITaskExecutionContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        return OnExecuteAsync(context);
    }

    /// <summary>
    /// The scheduler's entry point: blocks the task instance's thread until the task has run.
    /// </summary>
    public void Execute(ITaskExecutionContext context)
    {
        AsyncHelper.RunSynchronously(() => ExecuteAsync(context));
    }

    protected abstract Task OnExecuteAsync(ITaskExecutionContext context);
}
