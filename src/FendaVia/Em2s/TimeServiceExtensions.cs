namespace FendaVia.Em2s;

public static class TimeServiceExtensions
{
    /// <summary>
    /// The current UTC time without its fraction of a second.
    /// </summary>
    public static DateTime GetCurrentUtcTimeInSeconds(this ITimeService timeService)
    {
        DateTime now = timeService.GetCurrentUtcTime();

        return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
    }

    /// <summary>
    /// The UTC time in the time zone of the service.
    /// </summary>
    public static DateTime ConvertTimeToLocal(this ITimeService timeService, DateTime utcTime)
    {
        return TimeZoneHelper.ConvertTimeFromUtcToLocal(utcTime, timeService.TimeZone);
    }
}
