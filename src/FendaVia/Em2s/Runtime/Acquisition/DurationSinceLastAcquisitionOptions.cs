/*
 * Warning and error thresholds since the last acquisition: one and seven days by default.
 */
namespace FendaVia.Em2s.Runtime.Acquisition;

public class DurationSinceLastAcquisitionOptions
{
    public TimeSpan WarningThresholdTimespan { get; set; } = TimeSpan.FromDays(1);

    public TimeSpan ErrorThresholdTimespan { get; set; }   = TimeSpan.FromDays(7);
}
