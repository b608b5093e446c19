namespace FendaVia.Em2s.Execution;

/// <summary>
/// Options of a task run on request rather than by triggers.
/// </summary>
public abstract class RunnableTaskOptions : TaskOptions
{
    protected RunnableTaskOptions(bool generateUniqueId)
    {
        if (generateUniqueId)
        {
            UniqueId = Guid.NewGuid();
        }
    }
}
