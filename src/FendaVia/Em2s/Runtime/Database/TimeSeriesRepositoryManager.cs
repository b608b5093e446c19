/*
 * Stores the samples and saved properties of time series in PostgreSQL and reads them back, keyed
 * by data container name and series id. Each public method opens its own connection through the
 * base class, runs one parameterised statement and disposes both before returning, so no state is
 * shared between calls. Times are passed through ToUtc before they are bound, and values go
 * through the base's JSON serialization. Sample reads go through ReadDataSamplesAsync, which
 * answers with one entry per requested series. Properties are returned together with the first and
 * last sample times, which are computed from the stored samples.
 */
using static FendaVia.Em2s.Runtime.Database.StoredValues;
using System.Text.Json;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Configuration;
using Npgsql;
using NpgsqlTypes;

namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// Keeps the data samples and the saved properties of the time series in PostgreSQL, per data
/// container. A series holds at most one sample per time: saving another replaces it.
/// </summary>
internal sealed class TimeSeriesRepositoryManager : TimeSeriesSqlRepositoryBase, ITimeSeriesRepositoryManager
{
    /// <summary>
    /// The base checks both arguments for null and builds from them the database connection that
    /// every method here opens.
    /// </summary>
    public TimeSeriesRepositoryManager(IConfiguration configuration, Em2sRuntimeOptions options)
        : base(configuration, options)
    {
    }

    /// <summary>
    /// Removes the samples of the listed series in this container whose time falls within the
    /// range, both ends included because of BETWEEN, and reports how many rows went.
    /// </summary>
    public async Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        await using NpgsqlCommand command = new("""
            DELETE FROM time_series_data_sample
            WHERE data_container = @container AND time_series_id = ANY(@ids) AND sample_time BETWEEN @start AND @end
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        // GetIds removes repeated ids, and ANY(@ids) matches each stored row once whatever the
        // list holds.
        command.Parameters.AddWithValue("ids", GetIds(criteria.TimeSeries));
        // PostgreSQL's BETWEEN is not symmetric: a start after the end, such as 10:00 to 09:00,
        // matches no row and deletes nothing.
        command.Parameters.AddWithValue("start", ToUtc(criteria.StartTime));
        command.Parameters.AddWithValue("end", ToUtc(criteria.EndTime));

        // For a DELETE, ExecuteNonQueryAsync returns the number of rows removed, and that number
        // becomes the result.
        return new DeletedDataSamplesResult(await command.ExecuteNonQueryAsync(cancellationToken));
    }

    /// <summary>
    /// This store keeps no status records beside the samples (the first and last sample times are
    /// read from the samples themselves), so there is nothing to delete.
    /// </summary>
    public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// For each series, the sample at the query's time or, failing that, the last one before it;
    /// none if the series has no sample up to that time.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        // DISTINCT ON keeps the first row of each series in ORDER BY order, and with sample_time
        // DESC that is the latest sample at or before @time. With samples at 08:00 and 10:00, a
        // query at 09:00 yields the 08:00 sample, and a query at 07:00 yields no row, so that
        // series gets an empty list.
        await using NpgsqlCommand command = new("""
            SELECT DISTINCT ON (time_series_id) time_series_id, sample_time, value::text
            FROM time_series_data_sample
            WHERE data_container = @container AND time_series_id = ANY(@ids) AND sample_time <= @time
            ORDER BY time_series_id, sample_time DESC
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        command.Parameters.AddWithValue("ids", GetIds(timeSeries));
        command.Parameters.AddWithValue("time", ToUtc(query.Time));

        return await ReadDataSamplesAsync(command, timeSeries, cancellationToken);
    }

    /// <summary>
    /// Returns every sample of each series within the inclusive range. The ORDER BY sorts each
    /// series by time, and because the reader keeps row order, each returned list is ascending.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        await using NpgsqlCommand command = new("""
            SELECT time_series_id, sample_time, value::text
            FROM time_series_data_sample
            WHERE data_container = @container AND time_series_id = ANY(@ids) AND sample_time BETWEEN @start AND @end
            ORDER BY time_series_id, sample_time
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        command.Parameters.AddWithValue("ids", GetIds(timeSeries));
        command.Parameters.AddWithValue("start", ToUtc(query.StartTime));
        command.Parameters.AddWithValue("end", ToUtc(query.EndTime));

        return await ReadDataSamplesAsync(command, timeSeries, cancellationToken);
    }

    public async Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        // The aggregate subquery yields exactly one row even when the series has no samples (min
        // and max are then null), and the LEFT JOIN keeps that row when no properties are saved,
        // so the query always returns one row.
        await using NpgsqlCommand command = new("""
            SELECT samples.first_time, samples.last_time, properties.properties_type, properties.properties::text
            FROM (SELECT min(sample_time) AS first_time, max(sample_time) AS last_time
                  FROM time_series_data_sample
                  WHERE data_container = @container AND time_series_id = @id) AS samples
            LEFT JOIN time_series_properties AS properties
                   ON properties.data_container = @container AND properties.time_series_id = @id
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        command.Parameters.AddWithValue("id", timeSeries.Id);

        await using NpgsqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
        // There is no need to check the result of ReadAsync, because the query above always
        // produces a row.
        await reader.ReadAsync(cancellationToken);

        // A null type column means no properties row exists. Otherwise the stored type name is
        // resolved with throwOnError, so a name that no longer loads throws instead of yielding
        // null, and the JSON text is deserialized as that concrete type.
        ITimeSeriesPersistableProperties? persistableProperties = reader.IsDBNull(2)
            ? null
            : (ITimeSeriesPersistableProperties?)JsonSerializer.Deserialize(reader.GetString(3), Type.GetType(reader.GetString(2), throwOnError: true)!);

        // The first and last times are null when the series has no sample in this container.
        return new TimeSeriesProperties(
            reader.IsDBNull(0) ? null : reader.GetFieldValue<DateTime>(0),
            reader.IsDBNull(1) ? null : reader.GetFieldValue<DateTime>(1),
            persistableProperties);
    }

    /// <summary>
    /// Upserts all the given samples in one statement. For example, two samples of series A at
    /// 10:00 with values 1 and 2 are sent as the single row (A, 10:00, 2), because GroupBy keeps
    /// source order within a group. An empty input sends empty arrays and inserts nothing.
    /// </summary>
    public async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        // One row per series and time, the last given winning: a single INSERT may not touch a
        // row twice.
        var rows = timeSeriesDataSamples
            .SelectMany(samples => samples.DataSamples.Select(sample => (samples.TimeSeries.Id, Time: ToUtc(sample.Time), sample.Value)))
            .GroupBy(row => (row.Id, row.Time))
            .Select(group => group.Last())
            .ToArray();

        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        // unnest zips the three arrays element by element into rows, so they must have equal
        // length, which holds because all three are built from rows. ON CONFLICT overwrites the
        // value of a sample already stored at the same container, series and time.
        await using NpgsqlCommand command = new("""
            INSERT INTO time_series_data_sample (data_container, time_series_id, sample_time, value)
            SELECT @container, sample.id, sample.sample_time, sample.value
            FROM unnest(@ids, @times, @values) AS sample(id, sample_time, value)
            ON CONFLICT (data_container, time_series_id, sample_time) DO UPDATE SET value = excluded.value
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        command.Parameters.AddWithValue("ids", rows.Select(row => row.Id).ToArray());
        command.Parameters.AddWithValue("times", rows.Select(row => row.Time).ToArray());
        // The JSON strings from SerializeValue are bound as a jsonb array, so unnest yields jsonb
        // values rather than text.
        command.Parameters.AddWithValue("values", NpgsqlDbType.Array | NpgsqlDbType.Jsonb, rows.Select(row => SerializeValue(row.Value)).ToArray());
        await command.ExecuteNonQueryAsync(cancellationToken);

        // The result carries the lists the caller passed, not the deduplicated rows that were
        // written.
        return new SavedDataSamplesResult<TValue>(timeSeriesDataSamples);
    }

    /// <summary>
    /// Replaces the properties saved before for the series; they are stored as JSON with their
    /// type's assembly-qualified name.
    /// </summary>
    public async Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        // The runtime type, not the interface, drives both the serialization and the stored name,
        // so that GetPropertiesAsync can rebuild the same concrete type.
        Type type = properties.GetType();

        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        await using NpgsqlCommand command = new("""
            INSERT INTO time_series_properties (data_container, time_series_id, properties_type, properties)
            VALUES (@container, @id, @type, @properties)
            ON CONFLICT (data_container, time_series_id) DO UPDATE SET properties_type = excluded.properties_type, properties = excluded.properties
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        command.Parameters.AddWithValue("id", timeSeries.Id);
        // The assembly-qualified name is the form that Type.GetType resolves when the properties
        // are read back.
        command.Parameters.AddWithValue("type", type.AssemblyQualifiedName!);
        command.Parameters.AddWithValue("properties", NpgsqlDbType.Jsonb, JsonSerializer.Serialize(properties, type));
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Gives one entry per requested series, in the caller's order. A series with no rows gets an
    /// empty list, and a series listed twice gets the same list both times.
    /// </summary>
    private static async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> ReadDataSamplesAsync<TValue>(NpgsqlCommand command, IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, CancellationToken cancellationToken)
    {
        Dictionary<Guid, List<DataSample<TValue>>> samplesById = await ReadDataSamplesByIdAsync<TValue>(command, cancellationToken);

        return timeSeries
            .Select(series => new TimeSeriesDataSamples<TValue>(series, samplesById.GetValueOrDefault(series.Id) ?? []))
            .ToArray();
    }

    /// <summary>
    /// Positional record that carries the values GetPropertiesAsync reads as ITimeSeriesProperties.
    /// </summary>
    private sealed record TimeSeriesProperties(
        DateTime? FirstDataSampleTime,
        DateTime? LastDataSampleTime,
        ITimeSeriesPersistableProperties? PersistableProperties) : ITimeSeriesProperties;
}
