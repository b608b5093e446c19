/*
 * A recurring period one day long, passing the offset through to the base.
 */
namespace FendaVia.Em2s.Execution;

public class DailyRecurringPeriod : RecurringPeriod
{
    public DailyRecurringPeriod(TimeSpan offset)
        : base(TimeSpan.FromDays(1), offset)
    {
    }
}
