/*
 * Captures the current configuration version and the default simulation at construction and
 * exposes them as fixed properties, while forwarding service lookups to the injected provider.
 * Both values are read once in the constructor, so a context created before a version change keeps
 * the old values.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.VersionScope;

namespace Lordetro.Em2s.Application;

internal class VersionedApplicationContext : IVersionedApplicationContext
{
    private readonly IServiceProvider serviceProvider;

    public VersionedApplicationContext(
        IServiceProvider serviceProvider,
        IRuntimeCurrentVersionManager currentVersionManager,
        ISimulationManager simulationManager,
        IConfigurationVersionManager configurationVersionManager)
    {
        this.serviceProvider = serviceProvider;
        var currentVersionId = currentVersionManager.GetCurrentVersion();
        if (currentVersionId != null)
        {
            var versions = configurationVersionManager.Get(new ConfigurationVersionCriteria
            {
                VersionId = currentVersionId.Value,
            });
            // When a current version id is set but no stored version matches it, FirstOrDefault
            // yields null and Version stays null.
            Version = versions!.FirstOrDefault()!;
        }

        Simulation = simulationManager.GetDefault();
    }

    /// <remarks>
    /// The version is null for simulations preceding the first configuration version
    /// </remarks>
    public ConfigurationVersion? Version { get; }

    public Simulation? Simulation { get; }

    public object? GetService(Type serviceType)
    {
        return serviceProvider.GetService(serviceType);
    }
}
