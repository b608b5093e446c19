/*
 * Reads and writes one configuration version's entities. Reads come from the cache manager's map
 * when caching is on and the version is warm, else from the database, and are then turned into
 * entities and filtered by type. Saves and deletes run in a transaction that first checks and
 * locks the version row, and reach the cache only after the commit.
 */
using Microsoft.Extensions.Options;
using Npgsql;

namespace FendaVia.Em2s.Configuration;

internal sealed class ConfigurationRepository : IConfigurationRepository
{
    private readonly ConfigurationDatabase database;
    private readonly ConfigurationRepositoryCacheManager cacheManager;
    private readonly IOptions<CacheOptions> cacheOptions;
    private readonly int versionId;

    public ConfigurationRepository(ConfigurationDatabase database, ConfigurationRepositoryCacheManager cacheManager, IOptions<CacheOptions> cacheOptions, ConfigurationVersion version)
    {
        this.database = database;
        this.cacheManager = cacheManager;
        this.cacheOptions = cacheOptions;
        versionId = version.Id;
    }

    public IEnumerable<object> Get(ObjectCriteria criteria)
    {
        ValidationHelper.IsNotNull(criteria, nameof(criteria));

        // Null when caching is off or the version was never warmed, which sends the read to the
        // database.
        var cached = cacheOptions.Value.EnableCache ? cacheManager.TryGetEntities(versionId) : null;

        // On the cached path, requested ids the version does not hold are skipped rather than
        // failing; an empty id list means every entity.
        IEnumerable<StoredEntity> stored = cached is null
            ? database.LoadEntities(versionId, criteria.ObjectIds).Values
            : criteria.ObjectIds.Count == 0
                ? cached.Values
                : criteria.ObjectIds.Where(cached.ContainsKey).Select(id => cached[id]);

        // An empty type list keeps every entity; otherwise an entity stays when it is an instance
        // of any listed type, subclasses included.
        return stored.Select(s => s.ToEntity())
            .Where(entity => criteria.Types.Count == 0 || criteria.Types.Any(type => type.IsInstanceOfType(entity)))
            .ToList();
    }

    public void Save(IEnumerable<EntityBase> entities)
    {
        ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));

        var stored = entities.Select(StoredEntity.From).ToList();

        // Every entity goes through one command whose parameter values are swapped per row inside
        // the same transaction, so a failure part way leaves none of them saved.
        Write(stored, [], (connection, transaction) =>
        {
            using NpgsqlCommand command = new("""
                INSERT INTO configuration_entity (version_id, id, type_name, data) VALUES (@versionId, @id, @typeName, @data::json)
                ON CONFLICT (version_id, id) DO UPDATE SET type_name = excluded.type_name, data = excluded.data
                """, connection, transaction);
            command.Parameters.AddWithValue("versionId", versionId);
            var id = command.Parameters.Add("id", NpgsqlTypes.NpgsqlDbType.Uuid);
            var typeName = command.Parameters.Add("typeName", NpgsqlTypes.NpgsqlDbType.Text);
            var data = command.Parameters.Add("data", NpgsqlTypes.NpgsqlDbType.Text);

            foreach (StoredEntity entity in stored)
            {
                id.Value = entity.Id;
                typeName.Value = entity.TypeName;
                data.Value = entity.Data;
                command.ExecuteNonQuery();
            }
        });
    }

    public void Delete(IEnumerable<Guid> ids)
    {
        ValidationHelper.IsNotNull(ids, nameof(ids));

        var deleted = ids.ToArray();

        // Ids the version does not hold match no row and are ignored, here and in the cache.
        Write([], deleted, (connection, transaction) =>
        {
            using NpgsqlCommand command = new("DELETE FROM configuration_entity WHERE version_id = @versionId AND id = ANY(@ids)", connection, transaction);
            command.Parameters.AddWithValue("versionId", versionId);
            command.Parameters.AddWithValue("ids", deleted);
            command.ExecuteNonQuery();
        });
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Runs the write while holding the version row, so the version cannot be closed in between.
    /// </summary>
    private void Write(IReadOnlyCollection<StoredEntity> saved, IReadOnlyCollection<Guid> deleted, Action<NpgsqlConnection, NpgsqlTransaction> write)
    {
        using NpgsqlConnection connection = database.Open();
        using NpgsqlTransaction transaction = connection.BeginTransaction();
        // FOR SHARE makes a concurrent update of the version row, such as closing it, wait until
        // this transaction ends.
        using (NpgsqlCommand command = new("SELECT end_date IS NULL FROM configuration_version WHERE id = @versionId FOR SHARE", connection, transaction))
        {
            command.Parameters.AddWithValue("versionId", versionId);

            // A missing row gives null and a closed version gives false; both refuse the write.
            if (command.ExecuteScalar() is not true)
            {
                throw new InvalidOperationException($"The configuration version {versionId} is closed or does not exist: only the open version can be changed.");
            }
        }

        write(connection, transaction);
        transaction.Commit();
        // Updating the cache only after the commit leaves it untouched when the check or the write
        // throws.
        cacheManager.Update(versionId, saved, deleted);
    }
}
