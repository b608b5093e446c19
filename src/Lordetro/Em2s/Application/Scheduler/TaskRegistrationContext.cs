using FendaVia.Em2s;
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application.Scheduler;

public class TaskRegistrationContext
{
    private readonly ScheduledTaskRegistrations registrations;

    internal TaskRegistrationContext(ScheduledTaskRegistrations registrations)
    {
        this.registrations = registrations;
    }

    /// <summary>
    /// The options need a unique id (<see cref="ScheduledTaskOptions.WithUniqueId"/>); the
    /// scheduler refuses the task without one.
    /// </summary>
    public void RegisterTask(LocalizableString name, ITaskWorkflowFactory workflowFactory, ScheduledTaskOptions options)
    {
        registrations.Add(new ScheduledTaskDefinition(name, workflowFactory, options));
    }
}
