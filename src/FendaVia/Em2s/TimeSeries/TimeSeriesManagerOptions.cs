namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Bound from the <c>Em2s:TimeSeriesOptions</c> section.
/// </summary>
public class TimeSeriesManagerOptions
{
}
