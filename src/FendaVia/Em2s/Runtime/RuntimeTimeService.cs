using FendaVia.Em2s.Runtime.Configuration;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// The clock of the program, in the time zone its configuration names.
/// </summary>
internal class RuntimeTimeService(Em2sRuntimeConfiguration configuration) : ITimeService
{
    public TimeZoneInfo TimeZone => configuration.TimeZoneInfo;

    public DateTime GetCurrentUtcTime()
    {
        return DateTime.UtcNow;
    }
}
