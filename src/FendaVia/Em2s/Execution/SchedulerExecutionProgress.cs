namespace FendaVia.Em2s.Execution;

/// <summary>
/// What the scheduler is doing, as shown in the execution state.
/// </summary>
public class SchedulerExecutionProgress
{
    public SchedulerExecutionProgress(string activity)
    {
        ValidationHelper.IsNotNull(activity, nameof(activity));

        Activity = activity;
    }

    public string Activity { get; }
}
