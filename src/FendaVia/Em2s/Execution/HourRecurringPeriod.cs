namespace FendaVia.Em2s.Execution;

public class HourRecurringPeriod : RecurringPeriod
{
    public HourRecurringPeriod(HourRecurringPeriodValue value, TimeSpan offset)
        : base(TimeSpan.FromHours((int)value), offset)
    {
    }
}

/// <summary>
/// Each value is its number of hours.
/// </summary>
public enum HourRecurringPeriodValue
{
    Every1Hours = 1,
    Every2Hours = 2,
    Every3Hours = 3,
    Every4Hours = 4,
    Every6Hours = 6,
    Every8Hours = 8,
    Every12Hours = 12
}
