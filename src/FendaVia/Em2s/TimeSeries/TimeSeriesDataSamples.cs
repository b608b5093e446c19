/*
 * Pairs one series with its samples; the constructor rejects a null series and null sample items,
 * and the shared TValue ties both to one value type.
 */
namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Data samples of one series, in time order.
/// </summary>
public sealed class TimeSeriesDataSamples<TValue>
{
    public TimeSeriesDataSamples(TimeSeriesBase<TValue> timeSeries, IReadOnlyList<DataSample<TValue>> dataSamples)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

        TimeSeries = timeSeries;
        DataSamples = dataSamples;
    }

    public TimeSeriesBase<TValue> TimeSeries { get; }

    public IReadOnlyList<DataSample<TValue>> DataSamples { get; }
}
