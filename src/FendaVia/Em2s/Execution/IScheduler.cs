namespace FendaVia.Em2s.Execution;

/// <summary>
/// The scheduler as seen by the task instances it runs.
/// </summary>
public interface IScheduler
{
    void NotifyState(Action<ITaskInstance>? notifyAction, ITaskInstance taskInstance);

    /// <summary>
    /// Called by an instance once it has ended; the instance must have been registered through
    /// <see cref="AddInstance"/>.
    /// </summary>
    void OnEndTaskInstance(ITaskInstance instance);

    void AddInstance(ITaskInstance instance);
}
