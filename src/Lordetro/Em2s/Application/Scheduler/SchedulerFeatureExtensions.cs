using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Scheduler;

public static class SchedulerFeatureExtensions
{
    /// <summary>
    /// The tasks registered here are scheduled each time a version starts.
    /// </summary>
    public static void Scheduler(this RuntimeFeatures features, Action<SchedulerFeatureOptions> configure)
    {
        ValidationHelper.IsNotNull(configure, nameof(configure));

        configure(new SchedulerFeatureOptions(ScheduledTaskRegistrations.Get(features.Services)));
    }
}
