/*
 * Starts the program's host with the stateless runtime setting and a recording module, then checks
 * what that runtime sets up on an empty database: seeded configuration versions, the default
 * simulation, per-version services and scheduled tasks. Further tests apply versions, read
 * entities and time series dependencies from the current version, and build hierarchies. In each
 * of these, entities are first saved through the current version's configuration repository. The
 * module records each lifecycle callback by name so tests can compare the whole call order. It
 * also adds one scheduled task, whose presence shows whether scheduled tasks were registered.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Compute;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.Runtime.VersionScope;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.NormalStartTests;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Stateless;

/// <summary>
/// The stateless runtime through the program's host started with its setting on, on an empty
/// database.
/// </summary>
[Collection("Database")]
public class StatelessRuntimeTests
{
    /// <summary>
    /// The command-line form of the option that turns the stateless runtime on; each test passes it
    /// to StartAsync.
    /// </summary>
    private const string Setting = "--Em2s:StatelessRuntime=true";

    /// <summary>
    /// xunit creates a new class instance for each test, so every test gets a fresh module whose
    /// Calls list starts empty.
    /// </summary>
    private readonly Module module = new();

    public StatelessRuntimeTests()
    {
        // Empties the tables these tests touch so each test starts from an empty database; the
        // Database collection keeps these tests from running in parallel with others in that
        // collection.
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version", "time_series_data_sample", "time_series_properties",
                           "time_series_forecast_data_sample", "message_area_system_notification", "message_area_user_notification", "user_settings");
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task StartSeedsTheVersionsStartsTheDefaultSimulationAndStops(bool disableScheduledTasks)
    {
        // Both cases check the same startup; the theory only changes whether the module's
        // scheduled task is registered.
        await using var app = await StartAsync([Setting, $"--Em2s:ExecutionOptions:DisableScheduledTasks={disableScheduledTasks}"], r => r.RegisterModule("Module", module));
        IServiceProvider services = app.Services;

        Assert.Equal(RuntimeStatus.Running, Status(app));
        using (var client = new HttpClient())
        {
            // The host serves HTTP on its first URL and reports Healthy.
            Assert.Equal("Healthy", await client.GetStringAsync(app.Urls.First() + "/health"));
        }

        ConfigurationVersion[] versions = Versions(services);
        // Startup seeds two versions: Version 1, already closed with an end date, and Version 2,
        // still open with no end date.
        Assert.Equal([("Version 1", true), ("Version 2", false)], versions.Select(v => (v.Name, v.EndDate is not null)));
        // The default simulation runs on the closed version, not the open one.
        Assert.Equal(versions[0].Id, services.GetRequiredService<ISimulationManager>().GetDefault()!.VersionId);
        Assert.Equal(["Starting", "Started", "RuntimeStarted"], module.Calls);
        // Version 1 has its own time series manager.
        Assert.NotNull(services.GetRequiredService<IRuntimeVersionedServiceManager>().GetService(typeof(ITimeSeriesManager), versions[0].Id));
        // The module's task is found only when scheduled tasks are not disabled.
        Assert.Equal(!disableScheduledTasks, services.GetRequiredService<IRuntimeScheduler>().FindTasks(new TaskCriteria()).Any(t => t.UniqueId == module.TaskId));

        await app.StopAsync();

        Assert.Equal(RuntimeStatus.Stopped, Status(app));
        // Shutdown is the last callback, after the host has stopped.
        Assert.Equal("Shutdown", module.Calls[^1]);
    }

    [Fact]
    public async Task MaintenanceFlagStartsNoModule()
    {
        await using var app = await StartAsync([Setting, "--Em2s:EnableMaintenanceState=true"], r => r.RegisterModule("Module", module));

        // In maintenance the runtime starts no module, so not even Starting is called.
        Assert.Equal(RuntimeStatus.InMaintenance, Status(app));
        Assert.Empty(module.Calls);
    }

    [Fact]
    public async Task ApplyClosesTheOpenVersionOrRestartsAClosedOne()
    {
        await using var app = await StartAsync([Setting], r => r.RegisterModule("Module", module));
        var versionManager = app.Services.GetRequiredService<IRuntimeVersionManager>();
        var simulations = app.Services.GetRequiredService<ISimulationManager>();

        // With no argument, ApplyAsync closes the open Version 2, runs it and creates Version 3 as
        // the new open version.
        Assert.False((await versionManager.ApplyAsync()).HasErrors);

        ConfigurationVersion[] versions = Versions(app.Services);
        Assert.Equal([("Version 1", true), ("Version 2", true), ("Version 3", false)], versions.Select(v => (v.Name, v.EndDate is not null)));
        Assert.Equal(versions[1].Id, simulations.GetDefault()!.VersionId);
        Assert.Equal(versions[1].Id, app.Services.GetRequiredService<IRuntimeCurrentVersionManager>().GetCurrentVersion());
        // The module sees Closing for the old version and Starting and Started for the new one,
        // but RuntimeStarted only once, at host start.
        Assert.Equal(["Starting", "Started", "RuntimeStarted", "Closing", "Starting", "Started"], module.Calls);

        // Applying an already closed version moves the default simulation back to it without
        // creating another version.
        await versionManager.ApplyAsync(versions[0].Id);

        Assert.Equal(versions[0].Id, simulations.GetDefault()!.VersionId);
        Assert.Equal(3, Versions(app.Services).Length);
        // An id that matches no version throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => versionManager.ApplyAsync(999));
    }

    [Fact]
    public async Task EntityStoreAndDependencyGraphReadTheCurrentVersion()
    {
        await using var app = await StartAsync([Setting], _ => { });
        var plant = new Plant();
        // Saving and applying makes the plant part of the current version.
        await SaveAndApplyAsync(app.Services, plant);
        IEntityStore store = app.Services.GetRequiredService<IExecutionManager>().EntityStore!;

        Assert.Equal([plant.Id], store.GetEntities(typeof(Plant)).Select(e => e.Id));
        Assert.Equal(2, store.Entities.OfType<ScalarTimeSeries>().Count());
        // Asking for a type that is not an entity throws instead of returning nothing.
        Assert.Throws<InvalidOperationException>(() => store.GetEntities(typeof(string)));
        var flow = (TimeSeriesBase)store.GetEntityById(plant.Flow.Id);
        var doubled = (TimeSeriesBase)store.GetEntityById(plant.DoubledFlow.Id);
        var graph = app.Services.GetRequiredService<ITimeSeriesDependencyGraphFactory>().Create();

        // DoubledFlow has Flow as its only source, and Flow has no predecessors.
        Assert.Equal([flow.Id], graph.GetSources(doubled).Select(s => s.Id));
        Assert.Equal([doubled.Id], graph.GetTargets(flow).Select(s => s.Id));
        Assert.Equal([doubled.Id], graph.GetSuccessors(flow).Select(d => d.Target.Id));
        Assert.Equal([flow.Id], graph.GetPredecessors(doubled).Select(d => d.Source.Id));
        Assert.Empty(graph.GetPredecessors(flow));

        // Enriching compute options for DoubledFlow over an interval that starts and ends now
        // records Flow as its caching source.
        app.Services.GetRequiredService<IComputeOptionsBaseEnricher>()
           .Enrich(new InputTimeSeriesComputeOptions([new TimeSeriesInterval(doubled, DateTime.UtcNow, DateTime.UtcNow)]), graph);

        Assert.Equal([flow.Id], doubled.CachingSources.Select(s => s.Id));
    }

    [Fact]
    public async Task HierarchiesAreBuiltLevelByLevelAndCachedPerVersion()
    {
        await using var app = await StartAsync([Setting], r =>
        {
            // Site is registered as the hierarchy root entity and Plant as the navigation entity.
            r.Services.AddSingleton(new HierarchyRootEntityRegistration(typeof(Site)));
            r.Services.AddSingleton(new HierarchyNavigationEntityRegistration(typeof(Plant)));
        });
        var site = new Site { Name = "North" };
        var plant = new Plant { Name = "Pump", Parent = site };
        var level = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "Level", Parent = plant };
        await SaveAndApplyAsync(app.Services, site, plant, level);
        var hierarchies = app.Services.GetRequiredService<IHierarchyService>();
        var workspace = hierarchies.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);

        // Ancestors run from the root down and include the node itself.
        Assert.Equal(["North", "Pump", "Level"], hierarchies.GetNode(workspace, level.Id)!.GetAncestors().Nodes.Select(n => n.Name));
        // The root node is cached, so repeated calls return the same object.
        Assert.Same(hierarchies.GetRootNode(workspace), hierarchies.GetRootNode(workspace));
        var navigation = hierarchies.GetRootNode(hierarchies.GetDefinition(DefaultHierarchyDefinitions.NavigationHierarchy));
        // Only Plant is registered for navigation, and Pump shows no children there.
        Assert.Equal([("Pump", false)], navigation.Children.Select(c => (c.Name, c.HasChildren)));
        // The stateless runtime does not support this hierarchy.
        Assert.Throws<NotSupportedException>(() => hierarchies.GetRootNode(hierarchies.GetDefinition(DefaultHierarchyDefinitions.UserManagementHierarchy)));

        // Applying again gives a new current version, so the root cached for the previous version
        // is not reused and South appears.
        await SaveAndApplyAsync(app.Services, new Site { Name = "South" });

        Assert.Equal(["North", "South"], hierarchies.GetRootNode(workspace).Children.Select(c => c.Name).Order());
    }

    private static RuntimeStatus Status(WebApplication app)
    {
        return app.Services.GetRequiredService<IEm2sRuntime>().Status;
    }

    private static ConfigurationVersion[] Versions(IServiceProvider services)
    {
        return services.GetRequiredService<IConfigurationVersionManager>().Get(new ConfigurationVersionCriteria());
    }

    /// <summary>
    /// Saves into the current version's configuration repository and disposes it before ApplyAsync
    /// applies that version.
    /// </summary>
    private static async Task SaveAndApplyAsync(IServiceProvider services, params EntityBase[] entities)
    {
        var versions = services.GetRequiredService<IConfigurationVersionManager>();
        using (IConfigurationRepository repository = services.GetRequiredService<IConfigurationRepositoriesFactory>().CreateConfigurationRepository(versions.GetCurrent()!))
        {
            repository.Save(entities);
        }

        await services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync();
    }

    public sealed class Site : EntityBase
    {
        /// <summary>
        /// Each new Site gets its own Id.
        /// </summary>
        public Site() => Id = Guid.NewGuid();
    }

    private sealed class Module : RuntimeModuleBase
    {
        public Guid TaskId { get; } = Guid.NewGuid();

        public List<string> Calls { get; } = [];

        public override void Starting(ExecutionApplicationStartingContext context)
        {
            Calls.Add("Starting");
            // The workflow factory throws if called; the tests only look the task up by TaskId.
            context.ScheduledTasks.Add(new ScheduledTaskDefinition(LocalizableString.FromString("Module task"), _ => throw new NotSupportedException(),
                                                                   new ScheduledTaskOptions().WithUniqueId(TaskId)));
        }

        public override void Started(ExecutionApplicationModuleStartedContext context) => Calls.Add("Started");

        public override void Closing(ExecutionApplicationClosingContext context) => Calls.Add("Closing");

        public override Task RuntimeStartedAsync(RuntimeStartedContext context)
        {
            Calls.Add("RuntimeStarted");
            return Task.CompletedTask;
        }

        public override void ApplicationShutdown(ApplicationShutdownContext context) => Calls.Add("Shutdown");
    }
}
