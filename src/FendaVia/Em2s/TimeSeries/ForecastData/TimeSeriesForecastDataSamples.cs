namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// The data samples of one forecast of a series, the forecast being identified by the time it
/// was made (UTC).
/// </summary>
public sealed class TimeSeriesForecastDataSamples<TValue>
{
    public TimeSeriesForecastDataSamples(TimeSeriesBase<TValue> timeSeries, DateTime forecastTime, IReadOnlyList<DataSample<TValue>> dataSamples)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

        TimeSeries = timeSeries;
        ForecastTime = forecastTime;
        DataSamples = dataSamples;
    }

    public TimeSeriesBase<TValue> TimeSeries { get; }

    public DateTime ForecastTime { get; }

    public IReadOnlyList<DataSample<TValue>> DataSamples { get; }
}
