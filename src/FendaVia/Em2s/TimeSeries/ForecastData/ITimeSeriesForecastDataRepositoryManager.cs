/*
 * TimeSeriesForecastDataManager checks its arguments and its disposal, then forwards each call
 * here unchanged, so an implementation receives a non-null container and a non-null query where
 * one is taken.
 */
namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// The data store behind <see cref="TimeSeriesForecastDataManager"/>, per data container.
/// </summary>
public interface ITimeSeriesForecastDataRepositoryManager
{
    Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    /// <summary>
    /// The cancellation token has no default here because the manager always passes its own token
    /// through.
    /// </summary>
    Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);
}
