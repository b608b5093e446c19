using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// A series and the period (UTC, both ends included) a computation is about.
/// </summary>
public sealed class TimeSeriesInterval
{
    public TimeSeriesInterval(TimeSeriesBase timeSeries, DateTime startTime, DateTime endTime)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsTrue(startTime <= endTime, nameof(endTime));

        TimeSeries = timeSeries;
        StartTime = startTime;
        EndTime = endTime;
    }

    public TimeSeriesBase TimeSeries { get; }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }
}
