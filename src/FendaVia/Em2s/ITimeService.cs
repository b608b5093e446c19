/*
 * Gives the current UTC time, against which licence expiry is checked, and a time zone.
 */
namespace FendaVia.Em2s;

public interface ITimeService
{
    TimeZoneInfo TimeZone { get; }

    DateTime GetCurrentUtcTime();
}
