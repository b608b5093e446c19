/*
 * Guards the time-series operations on data samples, status records and properties. Each public
 * method first runs CheckState, which reads the isDisposed flag that Dispose sets and requires a
 * data container. It then checks its own arguments and passes the same arguments to the repository
 * manager, returning that call's task. Because every check comes before the repository call, an
 * invalid request throws without reaching storage.
 */
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Checks each request and hands it to the repository manager.
/// </summary>
public sealed class TimeSeriesManager : ITimeSeriesManager, IDisposable
{
    private readonly ITimeSeriesRepositoryManager repositoryManager;
    private bool isDisposed;

    /// <summary>
    /// Every dependency is required: a null one throws ArgumentNullException with its parameter
    /// name, and the nulls are checked in parameter order before the field is set.
    /// </summary>
    public TimeSeriesManager(
        ITimeSeriesDataContainerManager containerManager,
        ITimeSeriesRepositoryManager repositoryManager,
        IEm2sServiceProvider serviceProvider,
        IOptions<TimeSeriesManagerOptions> options)
    {
        ValidationHelper.IsNotNull(containerManager, nameof(containerManager));
        ValidationHelper.IsNotNull(repositoryManager, nameof(repositoryManager));
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));
        ValidationHelper.IsNotNull(options, nameof(options));

        this.repositoryManager = repositoryManager;
    }

    /// <summary>
    /// Like every method here, this one is not async. A failed check therefore throws straight to
    /// the caller instead of being stored in the returned task, and the repository's task is handed
    /// back as it is.
    /// </summary>
    public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.IsNotNull(criteria, nameof(criteria));
        ValidationHelper.IsNotNull(options, nameof(options));

        return repositoryManager.DeleteDataSamplesAsync(criteria, options, dataContainer, cancellationToken);
    }

    public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.IsNotNull(criteria, nameof(criteria));
        ValidationHelper.IsNotNull(options, nameof(options));

        return repositoryManager.DeleteDataSamplesStatusRecordsAsync(criteria, options, dataContainer, cancellationToken);
    }

    public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        // A null list or any null entry throws. An empty list passes and still goes to the
        // repository.
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        return repositoryManager.GetDataSamplesAsync(timeSeries, query, dataContainer, cancellationToken);
    }

    public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        return repositoryManager.GetDataSamplesAsync(timeSeries, query, dataContainer, cancellationToken);
    }

    public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        return repositoryManager.GetPropertiesAsync(timeSeries, dataContainer, cancellationToken);
    }

    public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        // The same rule applies here: a null list or null entry throws, and an empty list is
        // forwarded.
        ValidationHelper.AllItemsAreNotNull(timeSeriesDataSamples, nameof(timeSeriesDataSamples));

        return repositoryManager.SaveDataSamplesAsync(timeSeriesDataSamples, dataContainer, cancellationToken);
    }

    public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        CheckState(dataContainer);
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(properties, nameof(properties));

        return repositoryManager.SavePropertiesAsync(timeSeries, properties, dataContainer, cancellationToken);
    }

    /// <summary>
    /// Only sets the flag, so calling it twice does no harm. After that, every other public method
    /// fails in CheckState.
    /// </summary>
    public void Dispose()
    {
        isDisposed = true;
    }

    private void CheckState(TimeSeriesDataContainer dataContainer)
    {
        // The disposal check runs first. A disposed manager therefore throws
        // ObjectDisposedException even when the container is null as well.
        ObjectDisposedException.ThrowIf(isDisposed, this);
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
    }
}
