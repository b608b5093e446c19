namespace FendaVia.Em2s.Execution;

/// <summary>
/// Decides when a scheduled task runs, by calling <see cref="ITaskTriggerContext.QueueTask"/>
/// between Start and Stop.
/// </summary>
public abstract class TaskTrigger
{
    public abstract void Start(ITaskTriggerContext context);

    public abstract void Stop();
}
