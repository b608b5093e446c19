namespace FendaVia.Em2s.TimeSeries;

public interface ITimeSeriesDependencyGraph
{
    /// <summary>
    /// The series <paramref name="target"/> is computed from; empty for a series that is not
    /// computed or not in the graph.
    /// </summary>
    IReadOnlyList<TimeSeriesBase> GetSources(TimeSeriesBase target);
}
