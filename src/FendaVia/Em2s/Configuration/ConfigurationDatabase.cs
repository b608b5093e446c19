/*
 * Reads a configuration version's stored entities from the configuration_entity table in
 * PostgreSQL, keyed by entity id, over connections the platform database base class opens.
 */
using System.Collections.Immutable;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// The platform's PostgreSQL database as the configuration store reaches it.
/// </summary>
internal sealed class ConfigurationDatabase(IConfiguration configuration, Em2sRuntimeOptions options)
    : PlatformDatabaseConnection(configuration, options)
{
    public ImmutableDictionary<Guid, StoredEntity> LoadEntities(int versionId, ICollection<Guid>? ids = null)
    {
        using NpgsqlConnection connection = Open();
        using NpgsqlCommand command = new("SELECT id, type_name, data FROM configuration_entity WHERE version_id = @versionId", connection);
        command.Parameters.AddWithValue("versionId", versionId);

        // A null or empty id collection reads the whole version; otherwise the ids go as one array
        // parameter to ANY.
        if (ids is { Count: > 0 })
        {
            command.CommandText += " AND id = ANY(@ids)";
            command.Parameters.AddWithValue("ids", ids.ToArray());
        }

        var entities = ImmutableDictionary.CreateBuilder<Guid, StoredEntity>();

        using NpgsqlDataReader reader = command.ExecuteReader();

        while (reader.Read())
        {
            StoredEntity entity = new(reader.GetGuid(0), reader.GetString(1), reader.GetString(2));
            // Add throws on a repeated id; saves upsert on (version_id, id), which needs those
            // columns unique, so an id appears once per version.
            entities.Add(entity.Id, entity);
        }

        return entities.ToImmutable();
    }
}
