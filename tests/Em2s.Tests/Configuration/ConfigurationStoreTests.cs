/*
 * Tests the configuration version manager, the simulation manager and the repository cache, each
 * on a fresh store. Versions are created in turn, with the current one closed before the next is
 * created. The default simulation and the cache are then moved from the first version to the
 * second.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace Em2s.Tests.Configuration;

[Collection("Database")]
public class ConfigurationStoreTests
{
    [Fact]
    public void UpdateDefaultPointsTheOneDefaultSimulationAtTheVersion()
    {
        var services = ConfigurationStoreTestHost.Create();
        var manager = services.GetRequiredService<IConfigurationVersionManager>();
        var simulations = services.GetRequiredService<ISimulationManager>();
        var first = new ConfigurationVersion("Version 1");
        manager.Create(first);
        // The first version is closed before the second is created.
        manager.CloseCurrentVersionWithoutValidationAndAutoConfiguration();
        var second = new ConfigurationVersion("Version 2");
        manager.Create(second);

        // No default simulation exists until UpdateDefault is first called.
        Assert.Null(simulations.GetDefault());

        var created = simulations.UpdateDefault(new DefaultSimulationSettings(first));
        // The second call updates the same simulation: its id is kept and only its version
        // changes.
        var updated = simulations.UpdateDefault(new DefaultSimulationSettings(second));

        Assert.Equal(("Default", first.Id), (created.Name, created.VersionId));
        Assert.Equal((created.Id, second.Id), (updated.Id, updated.VersionId));
        Assert.Equal((created.Id, second.Id), (simulations.GetDefault()!.Id, simulations.GetDefault()!.VersionId));
    }

    [Fact]
    public void AWarmVersionIsReadFromTheCacheWhichATransferGivesTheNextVersion()
    {
        var services = ConfigurationStoreTestHost.Create(enableCache: true);
        var manager = services.GetRequiredService<IConfigurationVersionManager>();
        var cache = services.GetRequiredService<IConfigurationRepositoryCacheManager>();
        var first = new ConfigurationVersion("Version 1");
        manager.Create(first);
        var pump = new ConfigurationVersionManagerTests.Pump { Id = Guid.NewGuid(), Code = "P-1" };
        services.Repository(first).Save([pump]);

        // Loads the first version into the cache while the pump row still exists.
        cache.Warm(new ConfigurationRepositoryCacheWarmContext(first));
        // With the row deleted, a later read can find the pump only in the cache.
        services.DeleteRow(first.Id, pump.Id);
        manager.CloseCurrentVersionWithoutValidationAndAutoConfiguration();
        var second = new ConfigurationVersion("Version 2");
        manager.Create(second);
        // Moves the first version's cache over to the second version.
        cache.TransferVersionCache(first, null, second);

        Assert.True(cache.IsLoaded);
        // The second version's repository returns the pump from the transferred cache.
        Assert.Equal(pump.Id, Assert.IsType<ConfigurationVersionManagerTests.Pump>(Assert.Single(services.Repository(second).Get(new ObjectCriteria()))).Id);

        cache.DisposeVersionCache(second.Id);

        // Once its cache is disposed, the second version reads as empty.
        Assert.Empty(services.Repository(second).Get(new ObjectCriteria()));
    }
}
