namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Asks for the data samples of each series between two times (UTC).
/// </summary>
public sealed class IntervalTimeSeriesQuery
{
    public IntervalTimeSeriesQuery(DateTime startTime, DateTime endTime)
    {
        ValidationHelper.IsTrue(startTime <= endTime, nameof(endTime));

        StartTime = startTime;
        EndTime = endTime;
    }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }
}
