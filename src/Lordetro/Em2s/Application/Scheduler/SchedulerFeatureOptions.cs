using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Scheduler;

public class SchedulerFeatureOptions
{
    private readonly ScheduledTaskRegistrations registrations;

    internal SchedulerFeatureOptions(ScheduledTaskRegistrations registrations)
    {
        this.registrations = registrations;
    }

    /// <summary>
    /// Runs <paramref name="register"/> now, once: the tasks it registers keep their definition
    /// for every version start.
    /// </summary>
    public SchedulerFeatureOptions RegisterTasks(Action<TaskRegistrationContext> register)
    {
        ValidationHelper.IsNotNull(register, nameof(register));

        register(new TaskRegistrationContext(registrations));

        return this;
    }
}
