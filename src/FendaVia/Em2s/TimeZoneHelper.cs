namespace FendaVia.Em2s;

public static class TimeZoneHelper
{
    public static DateTime ConvertTimeFromUtcToLocal(DateTime utcTime, TimeZoneInfo timeZone)
    {
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), timeZone);
    }

    /// <summary>
    /// A local time that does not exist (skipped by a daylight saving change) is moved forward by
    /// the adjustment when <paramref name="moveInvalidTimeForward"/> is set; otherwise it throws.
    /// </summary>
    public static DateTime ConvertTimeToUtcWithDaylightSavings(DateTime localTime, TimeZoneInfo timeZone, bool moveInvalidTimeForward)
    {
        var unspecified = DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified);

        if (moveInvalidTimeForward && timeZone.IsInvalidTime(unspecified))
        {
            var rule = timeZone.GetAdjustmentRules().First(r => r.DateStart <= unspecified && unspecified <= r.DateEnd);
            unspecified = unspecified.Add(rule.DaylightDelta);
        }

        return TimeZoneInfo.ConvertTimeToUtc(unspecified, timeZone);
    }
}
