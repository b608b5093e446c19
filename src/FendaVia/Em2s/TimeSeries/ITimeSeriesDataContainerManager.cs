namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Keeps the data containers the time-series managers read and write.
/// </summary>
public interface ITimeSeriesDataContainerManager
{
}
