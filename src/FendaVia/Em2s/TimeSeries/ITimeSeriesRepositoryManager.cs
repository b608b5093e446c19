/*
 * Matches ITimeSeriesManager call for call, with the same parameters, except that every
 * cancellation token is required instead of defaulted, so callers must forward one explicitly.
 */
namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// The data store behind <see cref="TimeSeriesManager"/>: it holds the data samples, their status
/// records and the stored properties of each series, per data container.
/// </summary>
public interface ITimeSeriesRepositoryManager
{
    Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    /// <summary>
    /// Instant and interval queries are separate overloads, so an implementation serves each with
    /// its own lookup.
    /// </summary>
    Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    /// <summary>
    /// PersistableProperties in the result is null when no properties were saved for the series.
    /// </summary>
    Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

    /// <summary>
    /// The properties saved here are what a later GetPropertiesAsync returns as
    /// PersistableProperties.
    /// </summary>
    Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);
}
