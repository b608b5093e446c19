namespace FendaVia.Em2s.Execution;

/// <summary>
/// Options of a task; once frozen they can no longer be changed.
/// </summary>
public abstract class TaskOptions
{
    private bool isFrozen;

    public Guid UniqueId
    {
        get;
        protected set
        {
            CheckNotFrozen();
            field = value;
        }
    }

    /// <summary>
    /// Called on the thread pool once an instance of the task has ended.
    /// </summary>
    public Action<ITaskInstance>? OnCompletedAction
    {
        get;
        set
        {
            CheckNotFrozen();
            field = value;
        }
    }

    /// <summary>
    /// When false, a request to run the task while an instance is running is postponed until
    /// that instance ends.
    /// </summary>
    internal virtual bool AllowConcurrentExecutionInternal => false;

    internal void Freeze()
    {
        isFrozen = true;
    }

    protected void CheckNotFrozen()
    {
        if (isFrozen)
        {
            throw new InvalidOperationException("The task options are frozen and can no longer be changed.");
        }
    }
}
