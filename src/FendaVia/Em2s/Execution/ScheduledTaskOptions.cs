/*
 * Options of a scheduled task: whether it runs right after startup, its triggers, and a chainable
 * way to set its UniqueId.
 */
namespace FendaVia.Em2s.Execution;

public class ScheduledTaskOptions : TaskOptions
{
    public bool RunImmediatelyAfterStartup
    {
        get;
        set
        {
            // The setter calls CheckNotFrozen before storing the value. Triggers and WithUniqueId
            // make no such call.
            CheckNotFrozen();
            field = value;
        }
    }

    public ICollection<TaskTrigger> Triggers { get; } = new List<TaskTrigger>();

    public ScheduledTaskOptions WithUniqueId(Guid uniqueId)
    {
        UniqueId = uniqueId;

        return this;
    }
}
