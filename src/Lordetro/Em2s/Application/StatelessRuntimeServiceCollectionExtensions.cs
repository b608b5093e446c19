using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Compute;
using FendaVia.Em2s.Runtime.Services;
using Lordetro.Em2s.Application.Foundation.Hierarchy;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.Metrics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application;

internal static class StatelessRuntimeServiceCollectionExtensions
{
    /// <summary>
    /// The setting that makes the start run the stateless runtime instead of Em2sRuntime.
    /// </summary>
    public const string SettingKey = "Em2s:StatelessRuntime";

    /// <summary>
    /// Replaces the runtime AddEm2sRuntime registered, and the services that hold a loaded
    /// version, with those reading the entities through IEntityService. Whatever snapshots the
    /// simulation or version is transient, so the singletons resolving it see the current one.
    /// </summary>
    internal static IServiceCollection AddStatelessRuntime(this IServiceCollection services)
    {
        services.Replace(ServiceDescriptor.Singleton<IEm2sRuntime, StatelessRuntime>());
        services.AddSingleton<ConfigurationVersionRuntimeService>();
        services.Replace(ServiceDescriptor.Singleton<IExecutionManager, StatelessExecutionManager>());
        services.Replace(ServiceDescriptor.Transient<IExecutionContext, StatelessExecutionContext>());
        services.Replace(ServiceDescriptor.Transient<IEntityStore, StatelessEntityStore>());
        services.AddTransient<IApplicationContext, VersionedApplicationContext>();
        services.AddTransient<IVersionedApplicationContext, VersionedApplicationContext>();
        services.AddTransient<IComputeManager>(provider => ActivatorUtilities.CreateInstance<RuntimeComputeManager>(provider, provider.GetRequiredService<IExecutionContext>()));
        services.AddTransient(provider => provider.GetRequiredService<IExecutionRepositoriesFactory>()
            .CreateExecutionRepository(provider.GetRequiredService<ISimulationManager>().GetDefault()!));
        services.AddSingleton<StatelessTimeSeriesDependencyGraph>();
        services.Replace(ServiceDescriptor.Transient<ITimeSeriesDependencyGraphFactory, StatelessTimeSeriesDependencyGraphFactory>());
        services.AddSingleton<IComputeOptionsBaseEnricher, StatelessComputeOptionsBaseEnricher>();
        services.AddSingleton<ConfigurationToolInstrumentation>();
        services.AddSingleton<IExecutionVersionManager, StatelessExecutionVersionManager>();
        services.Replace(ServiceDescriptor.Singleton<IRuntimeVersionManager, StatelessRuntimeVersionManager>());
        services.AddSingleton<IEntityService, ConfigurationEntityService>();

        // The hierarchy feature adds its service only when none is registered yet.
        services.AddSingleton<HierarchyNodeCache>();
        services.AddSingleton<HierarchyContentProviderFactory>();
        services.AddSingleton<IHierarchyService>(provider => new StatelessHierarchyService(
            ActivatorUtilities.CreateInstance<HierarchyService>(provider), provider.GetRequiredService<HierarchyContentProviderFactory>()));

        return services;
    }
}
