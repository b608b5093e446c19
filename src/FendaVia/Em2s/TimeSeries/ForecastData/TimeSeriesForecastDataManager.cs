/*
 * Each public call first runs CheckState, which throws once Dispose has run and when the container
 * is null, then checks its own arguments. It returns the repository's task as is, without awaiting
 * it. Dispose only sets a flag; the repository manager is left as it was.
 */
namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// Checks each request and hands it to the forecast repository manager.
/// </summary>
public sealed class TimeSeriesForecastDataManager : ITimeSeriesForecastDataManager, IDisposable
{
    private readonly ITimeSeriesForecastDataRepositoryManager repositoryManager;
    private bool isDisposed;

    public TimeSeriesForecastDataManager(ITimeSeriesDataContainerManager containerManager, ITimeSeriesForecastDataRepositoryManager repositoryManager)
    {
        ValidationHelper.IsNotNull(containerManager, nameof(containerManager));
        ValidationHelper.IsNotNull(repositoryManager, nameof(repositoryManager));

        this.repositoryManager = repositoryManager;
    }

    public Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        // Because the method is not async, argument exceptions are thrown from this call itself
        // before any task exists.
        return repositoryManager.GetDataSamplesAsync(timeSeries, query, dataContainer, cancellationToken);
    }

    public Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        return repositoryManager.GetForecastsAsync(timeSeries, query, dataContainer, cancellationToken);
    }

    public Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.AllItemsAreNotNull(timeSeriesForecastDataSamples, nameof(timeSeriesForecastDataSamples));

        // Unlike the reads, no query is checked here: the forecast time comes with each
        // TimeSeriesForecastDataSamples item.
        return repositoryManager.SaveDataSamplesAsync(timeSeriesForecastDataSamples, dataContainer, cancellationToken);
    }

    public void Dispose()
    {
        // Later calls throw ObjectDisposedException through CheckState; calls already handed to
        // the repository keep running.
        isDisposed = true;
    }

    private void CheckState(TimeSeriesDataContainer dataContainer)
    {
        // The disposal check comes first, so a disposed manager reports ObjectDisposedException
        // even when the container is also null.
        ObjectDisposedException.ThrowIf(isDisposed, this);
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
    }
}
