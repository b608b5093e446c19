/*
 * Every call names the data container: TimeSeriesBase.GetDataStore gets it from
 * ITimeSeriesDataContainerManager for its store's simulation and pairs it with this manager.
 */
namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Reads and writes the data samples of time series in a data container.
/// </summary>
public interface ITimeSeriesManager
{
    /// <summary>
    /// Removes the samples of the criteria's series that fall within its time bounds and returns
    /// how many were removed.
    /// </summary>
    Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    /// <summary>
    /// TimeSeriesBase&lt;TValue&gt;.GetDataSampleAsync passes one series and takes the last sample
    /// of the first entry as the value at or before the query's time.
    /// </summary>
    Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the first and last sample times of the series and the persistable properties saved
    /// for it.
    /// </summary>
    Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
}
