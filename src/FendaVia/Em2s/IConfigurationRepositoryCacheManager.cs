/*
 * Declares a per-version in-memory cache of configuration entities and the context a warm-up
 * receives, which holds the version to load and, optionally, the user it is loaded for.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Keeps the entities of configuration versions in memory, one cache per version.
/// </summary>
public interface IConfigurationRepositoryCacheManager
{
    bool IsLoaded { get; }

    void Warm(ConfigurationRepositoryCacheWarmContext context);

    void TransferVersionCache(ConfigurationVersion from, ConfigurationUser? user, ConfigurationVersion to);

    void DisposeVersionCache(int versionId);
}

public class ConfigurationRepositoryCacheWarmContext
{
    public ConfigurationRepositoryCacheWarmContext(ConfigurationVersion version, ConfigurationUser? user = null)
    {
        // A version is required, but the user may be left null.
        ValidationHelper.IsNotNull(version, nameof(version));

        Version = version;
        User = user;
    }

    public ConfigurationVersion Version { get; }

    public ConfigurationUser? User { get; }
}
