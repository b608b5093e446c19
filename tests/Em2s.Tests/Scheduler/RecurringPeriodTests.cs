/*
 * Checks that an every-six-hours period offset by thirty minutes gives slots at 0:30, 6:30, 12:30
 * and 18:30, and returns the first slot strictly after the given time.
 */
using FendaVia.Em2s.Execution;
using Xunit;

namespace Em2s.Tests.Scheduler;

public class RecurringPeriodTests
{
    [Fact]
    public void NextOccurrenceIsStrictlyLaterAndCountedFromMidnightPlusOffset()
    {
        var period = new HourRecurringPeriod(HourRecurringPeriodValue.Every6Hours, TimeSpan.FromMinutes(30));
        var day = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc);

        Assert.Equal(day.AddHours(12.5), period.GetNextOccurrence(day.AddHours(7)));
        // A time that falls exactly on a slot moves on to the next slot.
        Assert.Equal(day.AddHours(18.5), period.GetNextOccurrence(day.AddHours(12.5)));
        Assert.Equal(day.AddHours(0.5), period.GetNextOccurrence(day));
    }
}
