using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Keeps each warmed version's stored entities in memory. The repositories read a version from
/// here when <see cref="CacheOptions.EnableCache"/> is set and the version is warm, and write
/// through to it. Versions are held as immutable maps, so a transfer shares the map and a write
/// replaces it.
/// </summary>
internal sealed class ConfigurationRepositoryCacheManager : IConfigurationRepositoryCacheManager
{
    private readonly ConfigurationDatabase database;
    private readonly ConcurrentDictionary<int, ImmutableDictionary<Guid, StoredEntity>> versions = new();

    public ConfigurationRepositoryCacheManager(ConfigurationDatabase database)
    {
        this.database = database;
    }

    public bool IsLoaded => !versions.IsEmpty;

    public void Warm(ConfigurationRepositoryCacheWarmContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        versions[context.Version.Id] = database.LoadEntities(context.Version.Id);
    }

    /// <summary>
    /// The user is not needed: the cache holds what the database holds, whoever made it.
    /// </summary>
    public void TransferVersionCache(ConfigurationVersion from, ConfigurationUser? user, ConfigurationVersion to)
    {
        ValidationHelper.IsNotNull(from, nameof(from));
        ValidationHelper.IsNotNull(to, nameof(to));

        if (versions.TryGetValue(from.Id, out var entities))
        {
            versions[to.Id] = entities;
        }
    }

    public void DisposeVersionCache(int versionId)
    {
        versions.TryRemove(versionId, out _);
    }

    internal ImmutableDictionary<Guid, StoredEntity>? TryGetEntities(int versionId)
    {
        return versions.GetValueOrDefault(versionId);
    }

    /// <summary>
    /// Applies a committed write to the version's cache, when the version is warm.
    /// </summary>
    internal void Update(int versionId, IReadOnlyCollection<StoredEntity> saved, IReadOnlyCollection<Guid> deleted)
    {
        while (versions.TryGetValue(versionId, out var entities)
               && !versions.TryUpdate(versionId, entities.SetItems(saved.Select(e => KeyValuePair.Create(e.Id, e))).RemoveRange(deleted), entities))
        {
        }
    }
}
