namespace FendaVia.Em2s.TimeSeries;

internal interface ITimeSeriesDependencyGraphInternal : ITimeSeriesDependencyGraph
{
    /// <summary>
    /// The series computed directly from <paramref name="source"/>.
    /// </summary>
    IReadOnlyList<TimeSeriesBase> GetTargets(TimeSeriesBase source);

    /// <summary>
    /// One dependency per series computed directly from <paramref name="timeSeries"/>.
    /// </summary>
    IReadOnlyList<TimeSeriesDependency> GetSuccessors(TimeSeriesBase timeSeries);

    /// <summary>
    /// One dependency per source of <paramref name="timeSeries"/>.
    /// </summary>
    IReadOnlyList<TimeSeriesDependency> GetPredecessors(TimeSeriesBase timeSeries);
}
