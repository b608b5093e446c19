/*
 * Each call takes the data container explicitly, so the same series can hold different forecasts
 * in different containers; TimeSeriesForecastDataManager implements these calls.
 */
namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// Reads and writes the forecasts of time series in a data container.
/// </summary>
public interface ITimeSeriesForecastDataManager
{
    /// <summary>
    /// Reads the samples within the query's interval of the forecast made at its ForecastTime.
    /// </summary>
    Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists, for the given series, the times at which forecasts were made within the query's
    /// interval.
    /// </summary>
    Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    /// <summary>
    /// The result lists the forecast samples that the store saved.
    /// </summary>
    Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
}
