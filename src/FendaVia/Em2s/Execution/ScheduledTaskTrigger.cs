/*
 * A Timer with no period is armed for the next occurrence and re-armed from inside each callback.
 * All fields are guarded by sync, and the task is queued outside the lock. Stop disposes the timer
 * and sets it to null, which a running callback checks before queuing.
 */
namespace FendaVia.Em2s.Execution;

/// <summary>
/// Queues the task at each occurrence of a recurring period, announcing the following one.
/// </summary>
public class ScheduledTaskTrigger : TaskTrigger
{
    private readonly RecurringPeriod period;
    private readonly Lock sync = new();
    private Timer? timer;
    private ITaskTriggerContext? context;
    private DateTime nextOccurrence;

    public ScheduledTaskTrigger(RecurringPeriod period)
    {
        ValidationHelper.IsNotNull(period, nameof(period));

        this.period = period;
    }

    public override void Start(ITaskTriggerContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        lock (sync)
        {
            timer?.Dispose();
            this.context = context;
            // Example with a 6-hour period and a 30-minute offset: at 07:10 UTC the anchor is
            // 00:30 and one whole period has passed, so the first occurrence is 12:30.
            nextOccurrence = period.GetNextOccurrence(DateTime.UtcNow);
            // Created without a due time, so the timer does not fire until ArmTimer sets one.
            timer = new Timer(_ => OnOccurrence());
            ArmTimer();
        }
    }

    public override void Stop()
    {
        lock (sync)
        {
            timer?.Dispose();
            timer = null;
            context = null;
        }
    }

    private void OnOccurrence()
    {
        ITaskTriggerContext taskContext;
        DateTime following;

        lock (sync)
        {
            // A callback already under way when Stop ran must not queue the task.
            if (timer == null)
            {
                return;
            }

            taskContext = context!;
            // The next date is derived from the previous occurrence, not from the clock, so a late
            // callback does not shift the schedule.
            following = period.GetNextOccurrence(nextOccurrence);
            nextOccurrence = following;
            ArmTimer();
        }

        // Queued outside the lock, so a slow QueueTask does not hold up Stop or Start.
        taskContext.QueueTask(following);
    }

    private void ArmTimer()
    {
        TimeSpan dueTime = nextOccurrence - DateTime.UtcNow;

        // Timer.Change rejects negative due times other than -1 ms, so a past occurrence is
        // clamped to fire at once. The infinite period makes each arming fire only once.
        timer!.Change(dueTime < TimeSpan.Zero ? TimeSpan.Zero : dueTime, Timeout.InfiniteTimeSpan);
    }
}
