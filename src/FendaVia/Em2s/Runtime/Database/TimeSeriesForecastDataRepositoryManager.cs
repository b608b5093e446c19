/*
 * Reads and writes the forecast samples of time series in a single PostgreSQL table. Each row is
 * keyed by data container, series id, forecast time and sample time, and holds a jsonb value.
 * Reads filter by container and by an array of series ids. They return exactly one entry per
 * requested series, in the order requested, with an empty list for series that have no rows. All
 * times go through ToUtc before being sent or returned, so writes and queries compare instants the
 * same way.
 */
using static FendaVia.Em2s.Runtime.Database.StoredValues;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Microsoft.Extensions.Configuration;
using Npgsql;
using NpgsqlTypes;

namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// Keeps the forecasts of the time series in PostgreSQL, per data container. A forecast is known
/// by its series and the time it was made; it holds at most one sample per time.
/// </summary>
internal sealed class TimeSeriesForecastDataRepositoryManager : TimeSeriesSqlRepositoryBase, ITimeSeriesForecastDataRepositoryManager
{
    public TimeSeriesForecastDataRepositoryManager(IConfiguration configuration, Em2sRuntimeOptions options)
        : base(configuration, options)
    {
    }

    /// <summary>
    /// For each series, the samples of its forecast made at the query's forecast time, within the
    /// query's interval.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        // Connections and commands are disposed asynchronously at the end of each method, so none
        // outlive a call.
        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        await using NpgsqlCommand command = new("""
            SELECT time_series_id, sample_time, value::text
            FROM time_series_forecast_data_sample
            WHERE data_container = @container AND time_series_id = ANY(@ids) AND forecast_time = @forecastTime
              AND sample_time BETWEEN @start AND @end
            ORDER BY time_series_id, sample_time
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        // The ids are sent as one array parameter and matched with ANY, so any number of series
        // costs one query.
        command.Parameters.AddWithValue("ids", GetIds(timeSeries));
        // The forecast time must equal a stored one exactly. A forecast made at 10:00 is not found
        // with 10:00:01.
        command.Parameters.AddWithValue("forecastTime", ToUtc(query.ForecastTime));
        // BETWEEN includes both ends, so samples at exactly the start or end time are returned.
        command.Parameters.AddWithValue("start", ToUtc(query.StartTime));
        command.Parameters.AddWithValue("end", ToUtc(query.EndTime));

        Dictionary<Guid, List<DataSample<TValue>>> samplesById = await ReadDataSamplesByIdAsync<TValue>(command, cancellationToken);

        // The result keeps the order of the timeSeries argument. A series that is listed twice
        // appears twice, with the same samples.
        return timeSeries
            .Select(series => new TimeSeriesForecastDataSamples<TValue>(series, ToUtc(query.ForecastTime), samplesById.GetValueOrDefault(series.Id) ?? []))
            .ToArray();
    }

    /// <summary>
    /// For each series, the times of the forecasts made within the query's interval, in order.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        // DISTINCT gives each forecast time once per series, however many samples that forecast
        // holds.
        await using NpgsqlCommand command = new("""
            SELECT DISTINCT time_series_id, forecast_time
            FROM time_series_forecast_data_sample
            WHERE data_container = @container AND time_series_id = ANY(@ids) AND forecast_time BETWEEN @start AND @end
            ORDER BY time_series_id, forecast_time
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        command.Parameters.AddWithValue("ids", GetIds(timeSeries));
        command.Parameters.AddWithValue("start", ToUtc(query.StartTime));
        command.Parameters.AddWithValue("end", ToUtc(query.EndTime));

        var timesById = new Dictionary<Guid, List<DateTime>>();

        // The reader is closed before the result is built. The connection stays open until the
        // method returns.
        await using (NpgsqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
        {
            while (await reader.ReadAsync(cancellationToken))
            {
                Guid id = reader.GetGuid(0);

                // The ORDER BY clause makes each series' list ascending as rows are appended. Two
                // rows for series S at 08:00 and 12:00 give the list [08:00, 12:00].
                if (!timesById.TryGetValue(id, out List<DateTime>? times))
                {
                    timesById[id] = times = new();
                }

                times.Add(reader.GetFieldValue<DateTime>(1));
            }
        }

        // A series with no forecast in the interval gets an empty list instead of being left out.
        return timeSeries
            .Select(series => new TimeSeriesForecasts(series, timesById.GetValueOrDefault(series.Id) ?? []))
            .ToArray();
    }

    /// <summary>
    /// Empty input still opens a connection. The statement then inserts no rows, because unnest of
    /// empty arrays yields nothing.
    /// </summary>
    public async Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        // One row per forecast and time, the last given winning: a single INSERT may not touch a
        // row twice.
        var rows = timeSeriesForecastDataSamples
            .SelectMany(forecast => forecast.DataSamples.Select(sample => (forecast.TimeSeries.Id, ForecastTime: ToUtc(forecast.ForecastTime), Time: ToUtc(sample.Time), sample.Value)))
            .GroupBy(row => (row.Id, row.ForecastTime, row.Time))
            .Select(group => group.Last())
            .ToArray();

        await using NpgsqlConnection connection = await OpenConnectionAsync(cancellationToken);
        // unnest pairs the four arrays position by position into rows. They all come from the same
        // rows array, so their lengths match. Rows that already exist have their value replaced.
        await using NpgsqlCommand command = new("""
            INSERT INTO time_series_forecast_data_sample (data_container, time_series_id, forecast_time, sample_time, value)
            SELECT @container, sample.id, sample.forecast_time, sample.sample_time, sample.value
            FROM unnest(@ids, @forecastTimes, @times, @values) AS sample(id, forecast_time, sample_time, value)
            ON CONFLICT (data_container, time_series_id, forecast_time, sample_time) DO UPDATE SET value = excluded.value
            """, connection);
        command.Parameters.AddWithValue("container", dataContainer.Name);
        command.Parameters.AddWithValue("ids", rows.Select(row => row.Id).ToArray());
        command.Parameters.AddWithValue("forecastTimes", rows.Select(row => row.ForecastTime).ToArray());
        command.Parameters.AddWithValue("times", rows.Select(row => row.Time).ToArray());
        // The values are sent as a jsonb array. Reads get the JSON back as text through
        // value::text.
        command.Parameters.AddWithValue("values", NpgsqlDbType.Array | NpgsqlDbType.Jsonb, rows.Select(row => SerializeValue(row.Value)).ToArray());
        await command.ExecuteNonQueryAsync(cancellationToken);

        // The result is built from the input as it was passed, not from the deduplicated rows.
        return new SavedForecastDataSamplesResult<TValue>(timeSeriesForecastDataSamples);
    }
}
