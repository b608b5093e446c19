/*
 * Exercises the configuration version lifecycle through the manager resolved from a fresh test
 * host. Creating a version makes it the open one. Closing it ends it, after validation and auto
 * configuration unless these are skipped. The next version starts from the closed one's entities.
 * Each test builds its own host and works only through the manager and per-version repositories,
 * so the tests share nothing but the database. The nested entity types give validation failures,
 * copying and singleton auto configuration something to act on.
 */
using System.ComponentModel.DataAnnotations;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Em2s.Tests.Configuration;

/// <summary>
/// The xUnit collection keeps these tests from running in parallel with the other database tests.
/// </summary>
[Collection("Database")]
public class ConfigurationVersionManagerTests
{
    [Fact]
    public void VersionsFollowOneAnotherWithAtMostOneOpen()
    {
        var manager = ConfigurationStoreTestHost.Create().GetRequiredService<IConfigurationVersionManager>();
        // Dated with the host's Now so that the start date can be compared exactly after the
        // close.
        var first = new ConfigurationVersion("First", ConfigurationStoreTestHost.Now) { Description = "the first" };

        manager.Create(first);

        Assert.Equal(first.Id, manager.GetCurrent()!.Id);
        // A second Create is refused while the first version is still open, so at most one version
        // is open at a time.
        Assert.Throws<InvalidOperationException>(() => manager.Create(new ConfigurationVersion("Second")));

        // This close skips validation and auto configuration. With no entities the result has no
        // errors, and the last validation time stays null.
        var results = manager.CloseCurrentVersionWithoutValidationAndAutoConfiguration();
        manager.Create(new ConfigurationVersion("Second"));

        Assert.False(results.HasErrors);
        var closed = Assert.Single(manager.Get(new ConfigurationVersionCriteria { VersionId = first.Id }));
        Assert.Equal(("First", "the first"), (closed.Name, closed.Description));
        Assert.Equal(ConfigurationStoreTestHost.Now, closed.StartDate);
        // The host's clock still gives Now when the version is closed, so the start and end dates
        // match.
        Assert.Equal(ConfigurationStoreTestHost.Now, closed.EndDate);
        Assert.Null(closed.LastValidationTime);
        // Criteria with no field set returns every version, here in creation order.
        Assert.Equal(["First", "Second"], manager.Get(new ConfigurationVersionCriteria()).Select(v => v.Name));
        Assert.Equal("Second", manager.GetCurrent()!.Name);
    }

    [Fact]
    public void CloseWithNoOpenVersionGivesNull()
    {
        var manager = ConfigurationStoreTestHost.Create().GetRequiredService<IConfigurationVersionManager>();

        Assert.Null(manager.CloseCurrent(new ConfigurationVersionClosingOptions()));
    }

    [Fact]
    public void CloseIsRefusedWhileAnEntityIsInvalidThenValidates()
    {
        var services = ConfigurationStoreTestHost.Create();
        var manager = services.GetRequiredService<IConfigurationVersionManager>();
        var version = new ConfigurationVersion("Version 1");
        manager.Create(version);
        var pump = new Pump { Id = Guid.NewGuid(), Name = "P1", Capacity = -1 };
        // Capacity -1 with no Code breaks both the Required attribute and the OnValidate rule.
        services.Repository(version).Save([pump]);

        // Auto configuration is off, so only validation decides the outcome. The ! is there
        // because CloseCurrent returns null when no version is open.
        var refused = manager.CloseCurrent(new ConfigurationVersionClosingOptions { DisableAutoConfiguration = true })!;

        Assert.True(refused.HasErrors);
        var pumpResults = Assert.Single(refused.ObjectsResults);
        Assert.Equal((pump.Id, "P1"), (pumpResults.ObjectId, pumpResults.ObjectName));
        // Attribute errors come before OnValidate errors, and a property error is prefixed with
        // the property name.
        Assert.Equal(["The Code field is required.", "Capacity: must not be negative"], pumpResults.Errors!.Select(e => e.Message));
        // A refused close leaves the version open, with no end date.
        Assert.Null(manager.GetCurrent()!.EndDate);

        pump.Code = "P-1";
        pump.Capacity = 10;
        services.Repository(version).Save([pump]);
        var accepted = manager.CloseCurrent(new ConfigurationVersionClosingOptions { DisableAutoConfiguration = true })!;

        Assert.False(accepted.HasErrors);
        Assert.Null(manager.GetCurrent());
        // A validated close records the host's Now as the last validation time.
        Assert.Equal(ConfigurationStoreTestHost.Now, manager.Get(new ConfigurationVersionCriteria { VersionId = version.Id }).Single().LastValidationTime);
    }

    [Fact]
    public void ANewVersionStartsFromThePreviousOneAndOnlyTheOpenOneCanChange()
    {
        var services = ConfigurationStoreTestHost.Create();
        var manager = services.GetRequiredService<IConfigurationVersionManager>();
        var first = new ConfigurationVersion("Version 1");
        manager.Create(first);
        var pump = new Pump { Id = Guid.NewGuid(), Code = "P-1" };
        var valve = new Valve { Id = Guid.NewGuid() };
        services.Repository(first).Save([pump, valve]);
        manager.CloseCurrentVersionWithoutValidationAndAutoConfiguration();
        var second = new ConfigurationVersion("Version 2");
        manager.Create(second);

        // Deleting from the second version must not touch the copy held by the first.
        services.Repository(second).Delete([valve.Id]);

        // The second version started with both entities copied, ids and values kept, and after the
        // delete only the pump is left.
        var copied = Assert.IsType<Pump>(Assert.Single(services.Repository(second).Get(new ObjectCriteria())));
        Assert.Equal((pump.Id, "P-1"), (copied.Id, copied.Code));
        Assert.Equal(2, services.Repository(first).Get(new ObjectCriteria()).Count());
        Assert.Single(services.Repository(first).Get(new ObjectCriteria { Types = { typeof(Valve) } }));
        // Saving into a closed version throws.
        Assert.Throws<InvalidOperationException>(() => services.Repository(first).Save([pump]));
    }

    [Fact]
    public void ClosingAutoConfiguresTheMissingSingletonEntityOnce()
    {
        // SiteSettings is registered as a singleton entity type, which auto configuration adds to
        // a version when it is absent.
        var services = ConfigurationStoreTestHost.Create(singletonEntityTypes: typeof(SiteSettings));
        var manager = services.GetRequiredService<IConfigurationVersionManager>();
        var first = new ConfigurationVersion("Version 1");
        manager.Create(first);

        // Default options leave auto configuration on, so closing the empty first version creates
        // its SiteSettings.
        manager.CloseCurrent(new ConfigurationVersionClosingOptions());
        var second = new ConfigurationVersion("Version 2");
        manager.Create(second);
        // ForceSaveAllEntities saves again the entities the second version copied. The asserts
        // below show that the singleton is not added a second time.
        manager.AutoConfigure(new AutoConfigurationOptions { ForceSaveAllEntities = true });

        var settings = Assert.IsType<SiteSettings>(Assert.Single(services.Repository(first).Get(new ObjectCriteria())));
        Assert.NotEqual(Guid.Empty, settings.Id);
        // The second version's only SiteSettings has the first version's id, so it is the copy and
        // not a new instance.
        Assert.Equal(settings.Id, ((SiteSettings)Assert.Single(services.Repository(second).Get(new ObjectCriteria()))).Id);
    }

    /// <summary>
    /// Checked both by its Required Code attribute and by OnValidate, and a validated close runs
    /// both.
    /// </summary>
    public sealed class Pump : EntityBase
    {
        [Required]
        public string? Code { get; set; }

        public int Capacity { get; set; }

        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            if (Capacity < 0)
            {
                // The lambda names the property, which gives the "Capacity: " prefix seen in the
                // error message.
                context.AddPropertyError(() => Capacity, "must not be negative");
            }
        }
    }

    public sealed class Valve : EntityBase
    {
    }

    public sealed class SiteSettings : EntityBase
    {
    }
}
