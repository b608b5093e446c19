/*
 * Creates the repositories through which configuration versions are read and written; every
 * configuration repository it makes shares the same database, cache manager and cache options and
 * is bound to the version it was given. One singleton is registered as both the configuration and
 * the execution repositories factory.
 */
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s.Configuration;

internal sealed class ConfigurationRepositoriesFactory : IConfigurationRepositoriesFactory, IExecutionRepositoriesFactory
{
    private readonly ConfigurationDatabase database;
    private readonly ConfigurationRepositoryCacheManager cacheManager;
    private readonly IOptions<CacheOptions> cacheOptions;

    public ConfigurationRepositoriesFactory(ConfigurationDatabase database, ConfigurationRepositoryCacheManager cacheManager, IOptions<CacheOptions> cacheOptions)
    {
        this.database = database;
        this.cacheManager = cacheManager;
        this.cacheOptions = cacheOptions;
    }

    public IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version)
    {
        ValidationHelper.IsNotNull(version, nameof(version));

        // The repository keeps only the version's Id, so later changes to the version object do
        // not reach it.
        return new ConfigurationRepository(database, cacheManager, cacheOptions, version);
    }

    public IExecutionRepository CreateExecutionRepository(Simulation simulation)
    {
        ValidationHelper.IsNotNull(simulation, nameof(simulation));

        return new ExecutionRepository();
    }
}
