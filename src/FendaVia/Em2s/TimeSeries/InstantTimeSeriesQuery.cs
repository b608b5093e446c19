namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Asks for the data sample of each series at one time (UTC).
/// </summary>
public sealed class InstantTimeSeriesQuery
{
    public InstantTimeSeriesQuery(DateTime time)
    {
        Time = time;
    }

    public DateTime Time { get; }
}
