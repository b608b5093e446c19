using FendaVia.Em2s;
using FendaVia.Em2s.Runtime.Acquisition;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Monitoring.Acquisition;

namespace Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;

/// <summary>
/// Judges the time since a series' last sample against the thresholds of
/// <c>Em2s:AcquisitionOptions:DurationSinceLastAcquisition</c>: Warning beyond the warning one,
/// Error beyond the error one.
/// </summary>
internal class AcquisitionDelayProvider : IAcquisitionDelayProvider
{
    private readonly DurationSinceLastAcquisitionOptions thresholds;

    public AcquisitionDelayProvider(Em2sRuntimeConfiguration configuration)
    {
        thresholds = configuration.AcquisitionOptions.DurationSinceLastAcquisition;
    }

    /// <summary>
    /// Entities are loaded without their sample times, so the series' times are first read from
    /// its store; the series keeps them.
    /// </summary>
    public AcquisitionDelayInfo GetAcquisitionDelayInfo(DateTime now, TimeSeriesBase timeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        AsyncHelper.RunSynchronously(() => timeSeries.RefreshDataSampleTimesAsync());

        if (timeSeries.LastDataSampleTime is not { } lastDataSampleTime)
        {
            return new AcquisitionDelayInfo(AcquisitionDelayStatus.Unknown, null);
        }

        var duration = now - lastDataSampleTime;
        var status = duration > thresholds.ErrorThresholdTimespan ? AcquisitionDelayStatus.Error
            : duration > thresholds.WarningThresholdTimespan ? AcquisitionDelayStatus.Warning
            : AcquisitionDelayStatus.OK;

        return new AcquisitionDelayInfo(status, duration);
    }
}
