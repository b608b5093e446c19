/*
 * Reports a fixed UTC instant and the UTC time zone, so results depend on no real clock.
 */
using FendaVia.Em2s;

namespace Em2s.Tests.License;

internal sealed class FixedTimeService(DateTime utcNow) : ITimeService
{
    public TimeZoneInfo TimeZone => TimeZoneInfo.Utc;

    public DateTime GetCurrentUtcTime() => utcNow;
}
