namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// The status records kept by the data store for the given series.
/// </summary>
public sealed class TimeSeriesDataSamplesStatusRecordsDeletionCriteria
{
    public TimeSeriesDataSamplesStatusRecordsDeletionCriteria(IReadOnlyList<TimeSeriesBase> timeSeries)
    {
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

        TimeSeries = timeSeries;
    }

    public IReadOnlyList<TimeSeriesBase> TimeSeries { get; }
}

public sealed class TimeSeriesDataSamplesStatusRecordsDeletionOptions
{
}
