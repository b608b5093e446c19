using FendaVia.Em2s.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Configuration;

internal static class ConfigurationStoreServiceCollectionExtensions
{
    /// <summary>
    /// The configuration side on PostgreSQL. The cache manager is registered even when
    /// <see cref="CacheOptions.EnableCache"/> is off: the repositories then never read from it, and
    /// RuntimeVersionManager, whose shorter constructor would leave it null, always gets it.
    /// </summary>
    internal static IServiceCollection AddConfigurationStore(this IServiceCollection services)
    {
        services.AddSingleton<ConfigurationDatabase>();
        services.AddSingleton<ConfigurationRepositoryCacheManager>();
        services.AddSingleton<IConfigurationRepositoryCacheManager>(provider => provider.GetRequiredService<ConfigurationRepositoryCacheManager>());
        services.AddSingleton<ConfigurationRepositoriesFactory>();
        services.AddSingleton<IConfigurationRepositoriesFactory>(provider => provider.GetRequiredService<ConfigurationRepositoriesFactory>());
        services.AddSingleton<IExecutionRepositoriesFactory>(provider => provider.GetRequiredService<ConfigurationRepositoriesFactory>());
        services.AddSingleton<IConfigurationVersionManager, ConfigurationVersionManager>();
        services.AddSingleton<ISimulationManager, SimulationManager>();

        return services;
    }
}
