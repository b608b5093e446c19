using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

public interface IAcquisitionDelayProvider
{
    AcquisitionDelayInfo GetAcquisitionDelayInfo(DateTime now, TimeSeriesBase timeSeries);
}

/// <param name="DurationSinceLastValue">Null for a series with no sample.</param>
public record AcquisitionDelayInfo(AcquisitionDelayStatus AcquisitionDelayStatus, TimeSpan? DurationSinceLastValue);
