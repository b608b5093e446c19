/*
 * Holds a fixed set of scheduled task definitions.
 */
namespace FendaVia.Em2s.Execution;

public class ScheduledTasksConfiguration
{
    public ScheduledTasksConfiguration(IEnumerable<ScheduledTaskDefinition> scheduledTasks)
    {
        ValidationHelper.AllItemsAreNotNull(scheduledTasks, nameof(scheduledTasks));

        // Copied into an array, so later changes to the source sequence are not seen.
        ScheduledTasks = scheduledTasks.ToArray();
    }

    public IReadOnlyCollection<ScheduledTaskDefinition> ScheduledTasks { get; }
}
