using System.Text.Json;
using System.Text.Json.Serialization;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// What the PostgreSQL time-series stores share: the connection and the form values and times
/// take in the database. Values are stored as JSON; times as UTC.
/// </summary>
internal abstract class TimeSeriesSqlRepositoryBase
{
    private static readonly JsonSerializerOptions ValueSerializerOptions = new()
    {
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    };

    private readonly PlatformDatabaseConnection database;

    protected TimeSeriesSqlRepositoryBase(IConfiguration configuration, Em2sRuntimeOptions options)
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));
        ValidationHelper.IsNotNull(options, nameof(options));

        database = new PlatformDatabaseConnection(configuration, options);
    }

    protected Task<NpgsqlConnection> OpenConnectionAsync(CancellationToken cancellationToken) => database.OpenAsync(cancellationToken);

    protected static string SerializeValue<TValue>(TValue value) => JsonSerializer.Serialize(value, ValueSerializerOptions);

    protected static TValue DeserializeValue<TValue>(string json) => JsonSerializer.Deserialize<TValue>(json, ValueSerializerOptions)!;

    protected static Guid[] GetIds(IEnumerable<IEntityBase> timeSeries) => timeSeries.Select(series => series.Id).Distinct().ToArray();

    /// <summary>
    /// Reads rows of (series id, time, value), grouped by series id, each in the rows' order.
    /// </summary>
    protected static async Task<Dictionary<Guid, List<DataSample<TValue>>>> ReadDataSamplesByIdAsync<TValue>(NpgsqlCommand command, CancellationToken cancellationToken)
    {
        var samplesById = new Dictionary<Guid, List<DataSample<TValue>>>();

        await using NpgsqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            Guid id = reader.GetGuid(0);

            if (!samplesById.TryGetValue(id, out List<DataSample<TValue>>? samples))
            {
                samplesById[id] = samples = new();
            }

            samples.Add(new DataSample<TValue>(reader.GetFieldValue<DateTime>(1), DeserializeValue<TValue>(reader.GetString(2))));
        }

        return samplesById;
    }
}
