namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// The data samples of the given series between two times (UTC), both included.
/// </summary>
public sealed class TimeSeriesDataSamplesDeletionCriteria
{
    public TimeSeriesDataSamplesDeletionCriteria(IReadOnlyList<TimeSeriesBase> timeSeries, DateTime startTime, DateTime endTime)
    {
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsTrue(startTime <= endTime, nameof(endTime));

        TimeSeries = timeSeries;
        StartTime = startTime;
        EndTime = endTime;
    }

    public IReadOnlyList<TimeSeriesBase> TimeSeries { get; }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }
}

public sealed class TimeSeriesDataSamplesDeletionOptions
{
}
