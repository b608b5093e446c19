namespace FendaVia.Em2s;

public static class DateTimeHelper
{
    /// <summary>
    /// The nearest multiple of <paramref name="interval"/> counted from DateTime.MinValue (so
    /// from midnight for intervals that divide a day); halfway rounds up.
    /// </summary>
    public static DateTime Round(this DateTime time, TimeSpan interval)
    {
        ValidationHelper.IsTrue(interval > TimeSpan.Zero, nameof(interval));

        long periods = (time.Ticks + interval.Ticks / 2) / interval.Ticks;

        return new DateTime(periods * interval.Ticks, time.Kind);
    }

    public static DateTime RoundToSeconds(this DateTime time)
    {
        return time.Round(TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Whole seconds since 1970-01-01 UTC; the time is taken as UTC.
    /// </summary>
    public static long ToUnixTimestamp(this DateTime time)
    {
        return new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Utc)).ToUnixTimeSeconds();
    }
}
