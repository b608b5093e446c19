using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Defines a health check providing information about the configuration cache.
/// </summary>
[ExcludeFromCodeCoverage]
public class ConfigurationCacheHealthCheck : IHealthCheck
{
    private readonly IConfigurationApplication configurationApplication;
    private readonly IOptions<CacheOptions> cacheOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationCacheHealthCheck"/> class.
    /// </summary>
    /// <param name="configurationApplication">The configuration application.</param>
    public ConfigurationCacheHealthCheck(IConfigurationApplication configurationApplication, IOptions<CacheOptions> cacheOptions)
    {
        this.configurationApplication = configurationApplication;
        this.cacheOptions = cacheOptions;
    }

    /// <summary>
    /// Runs the health check, returning the status of the component being checked.
    /// </summary>
    /// <param name="context">A context object associated with the current execution.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to cancel the health check.</param>
    /// <returns>
    /// A <see cref="Task"/> that completes when the health check has finished, yielding the status of the component being checked.
    /// </returns>
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        // The cache manager is looked up before any status check, so a missing service gives null
        // here and is then reported as not loaded rather than raising.
        var cacheManager = configurationApplication.TryGetService<IConfigurationRepositoryCacheManager>();

        // When caching is switched off there is nothing to load, so the check reports healthy
        // whatever the state of the cache manager.
        if (cacheOptions.Value.EnableCache is false)
        {
            return Task.FromResult(HealthCheckResult.Healthy("Cache disabled"));
        }

        if (configurationApplication is null)
        {
            return Task.FromResult(HealthCheckResult.Unhealthy("Cache not loaded"));
        }

        // Healthy only when the cache manager exists and reports that it has finished loading; any
        // other case falls through to unhealthy.
        if (cacheManager is not null && cacheManager.IsLoaded)
        {
            return Task.FromResult(HealthCheckResult.Healthy("Cache loaded"));
        }

        return Task.FromResult(HealthCheckResult.Unhealthy("Cache not loaded"));
    }
}
