namespace FendaVia.Em2s.Execution;

/// <summary>
/// Occurrences every period, counted in UTC from midnight plus an offset.
/// </summary>
public abstract class RecurringPeriod
{
    private readonly TimeSpan period;
    private readonly TimeSpan offset;

    private protected RecurringPeriod(TimeSpan period, TimeSpan offset)
    {
        this.period = period;
        this.offset = offset;
    }

    /// <summary>
    /// The first occurrence strictly after <paramref name="time"/>.
    /// </summary>
    internal DateTime GetNextOccurrence(DateTime time)
    {
        DateTime anchor = time.Date + offset;
        long elapsedPeriods = (long)Math.Floor((double)(time - anchor).Ticks / period.Ticks);

        return anchor.AddTicks((elapsedPeriods + 1) * period.Ticks);
    }
}
