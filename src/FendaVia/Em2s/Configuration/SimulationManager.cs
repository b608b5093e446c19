/*
 * Reads and writes the default simulation row over Npgsql. Each call opens its own connection, and
 * both methods map the first row returned through ReadSimulation.
 */
using FendaVia.Em2s.Execution;
using Npgsql;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// The default simulation is one row, made on first use and pointed at each version applied.
/// </summary>
internal sealed class SimulationManager : ISimulationManager
{
    private const string DefaultSimulationName = "Default";

    private readonly ConfigurationDatabase database;

    public SimulationManager(ConfigurationDatabase database)
    {
        this.database = database;
    }

    public Simulation? GetDefault()
    {
        using NpgsqlConnection connection = database.Open();
        using NpgsqlCommand command = new("SELECT id, name, version_id FROM simulation WHERE is_default", connection);

        return ReadSimulation(command);
    }

    /// <summary>
    /// One statement inserts or updates: the conflict target is the unique index over is_default
    /// where it is true, so a second default row is refused and only version_id changes. The name
    /// is the one written by the first insert.
    /// </summary>
    public Simulation UpdateDefault(DefaultSimulationSettings settings)
    {
        ValidationHelper.IsNotNull(settings, nameof(settings));

        using NpgsqlConnection connection = database.Open();
        using NpgsqlCommand command = new("""
            INSERT INTO simulation (name, version_id, is_default) VALUES (@name, @versionId, true)
            ON CONFLICT (is_default) WHERE is_default DO UPDATE SET version_id = excluded.version_id
            RETURNING id, name, version_id
            """, connection);
        command.Parameters.AddWithValue("name", DefaultSimulationName);
        command.Parameters.AddWithValue("versionId", settings.Version.Id);

        // RETURNING gives back the inserted or updated row, so the result is not null.
        return ReadSimulation(command)!;
    }

    private static Simulation? ReadSimulation(NpgsqlCommand command)
    {
        using NpgsqlDataReader reader = command.ExecuteReader();

        return reader.Read()
            ? new Simulation { Id = reader.GetInt32(0), Name = reader.GetString(1), VersionId = reader.GetInt32(2) }
            : null;
    }
}
