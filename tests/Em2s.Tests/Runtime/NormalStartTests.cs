/*
 * Starts the program's host against the local database with entity types defined below, and checks
 * how configuration versions are created, validated, loaded, started, computed and audited. The
 * constructor resets the tables before every test, so each start sees an empty configuration. Save
 * writes entities into the current version through a repository, and the runtime version manager
 * then applies it. Plant carries a Flow series and a DoubledFlow series computed by Twice, which
 * lets one test run a real compute. Settings has a required property for validation failures, and
 * Site serves as an entity type declared singleton.
 */
using System.ComponentModel.DataAnnotations;
using FendaVia.Em2s;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.Runtime.VersionScope;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Audit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Runtime;

/// <summary>
/// The normal start and the application of versions, through the program's host on the local
/// database, with entity types a module would define.
/// </summary>
[Collection("Database")]
public class NormalStartTests
{
    /// <summary>
    /// Fixed UTC instant from which the sample times and the compute interval are built.
    /// </summary>
    private static readonly DateTime T0 = new(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Runs before every test; the Database collection keeps these tests from running in parallel
    /// with other classes that reset the same tables.
    /// </summary>
    public NormalStartTests()
    {
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
    }

    [Fact]
    public async Task EmptyDatabaseGetsAValidInitialVersionWhichIsApplied()
    {
        var module = new RecordingModule();

        await using var app = await StartAsync([], runtime => runtime.RegisterModule("Recording", module));

        Assert.Equal(RuntimeStatus.Operational, RuntimeHostTests.Runtime(app).Status);
        // On an empty database the module first sees the configuration application ready, then the
        // runtime started with a loaded store.
        Assert.Equal(["Ready", "Started"], module.Calls);
        Assert.True(module.StartedStore!.IsLoaded);
        ConfigurationVersion[] versions = app.Services.GetRequiredService<IConfigurationVersionManager>().Get(new ConfigurationVersionCriteria());
        // The start leaves two versions: the initial one, which has been validated, and a Version
        // 1 with no end date.
        Assert.Equal(["Initial version", "Version 1"], versions.Select(v => v.Name));
        Assert.NotNull(versions[0].LastValidationTime);
        Assert.Null(versions[1].EndDate);
        // The running simulation belongs to the initial version, the first entry of the list.
        Assert.Equal(versions[0].Id, app.Services.GetRequiredService<IExecutionManager>().EntityStore!.Simulation.VersionId);
    }

    [Fact]
    public async Task AppliedVersionRunsItsEntitiesComputesAndIsAudited()
    {
        // The dump directory makes the runtime write DGML graph files of the entity store and of
        // each compute, checked further down.
        string dumps = Directory.CreateTempSubdirectory().FullName;
        await using var app = await StartAsync([$"--Em2s:DumpGraphOptions:DgmlDumpDirectory={dumps}"], _ => { });
        IServiceProvider services = app.Services;
        var executionManager = services.GetRequiredService<IExecutionManager>();
        var versionManager = services.GetRequiredService<IRuntimeVersionManager>();
        // The plant and its two series are saved into the current version, Version 1, before it is
        // applied, so they are among the loaded entities.
        Plant plant = Save(services, new Plant())[0];
        var states = new List<ExecutionState>();
        // Subscribed before applying so the whole sequence of state changes is collected; Distinct
        // below folds any state reported more than once.
        executionManager.ExecutionStateChanged += (_, e) => states.Add(e.ExecutionState.State);

        // Without a version id the current version, Version 1, is applied; the user given here is
        // the one the audit entry records.
        var result = await versionManager.ApplyAsync(user: new ConfigurationUser("alice", false, ConfigurationUserContext.Asset, "alice"));

        Assert.False(result.HasErrors);
        // Applying first stops the running version, then loads and starts the new one, in exactly
        // this order.
        Assert.Equal([ExecutionState.Stopping, ExecutionState.Stopped, ExecutionState.Loading, ExecutionState.Loaded, ExecutionState.Starting, ExecutionState.Started],
                     states.Distinct());
        IExecutionContext context = executionManager.CurrentContext!;
        Assert.Equal("Version 1", Version(services, context.Simulation.VersionId).Name);
        var flow = (ScalarTimeSeries)context.EntityStore.GetEntityById(plant.Flow.Id);
        var doubled = (ScalarTimeSeries)context.EntityStore.GetEntityById(plant.DoubledFlow.Id);
        var timeSeriesManager = context.GetService<ITimeSeriesManager>();
        var container = services.GetRequiredService<ITimeSeriesDataContainerManager>().GetDataContainer(context.Simulation);
        // Two samples one hour apart, values 1 and 2, are written to Flow in the data container of
        // the running simulation.
        await timeSeriesManager.SaveDataSamplesAsync([new TimeSeriesDataSamples<double>(flow, [new(T0, 1), new(T0.AddHours(1), 2)])], container);

        // Computing DoubledFlow over the same hour runs Twice, which reads Flow and writes each
        // sample doubled.
        ComputeResults results = context.ComputeManager.Compute(new OutputTimeSeriesComputeOptions([new TimeSeriesInterval(doubled, T0, T0.AddHours(1))]));

        Assert.True(results.IsSucceeded);
        Assert.Equal(ComputationState.Computed, context.ComputeManager.State.State);
        var read = await timeSeriesManager.GetDataSamplesAsync([doubled], new IntervalTimeSeriesQuery(T0, T0.AddHours(1)), container);
        // The values 1 and 2 doubled give 2 and 4, at the same two times.
        Assert.Equal([2.0, 4.0], read[0].DataSamples.Select(s => s.Value));
        Assert.True(File.Exists(Path.Combine(dumps, "EntityStore.dgml")));
        // The one compute run leaves exactly one compute dump, whose name ends in a varying part.
        Assert.Single(Directory.GetFiles(dumps, "ComputeManagerDump_*.dgml"));
        // Loading a simulation while the execution manager already holds one is refused.
        Assert.Throws<InvalidOperationException>(() => executionManager.LoadSimulation(context.Simulation));
        var log = Assert.Single(await services.GetRequiredService<IAuditLogService>().GetLogsAsync(new AuditLogQuery()));
        Assert.Equal(("alice", "ConfigurationVersionApplied"), (log.User, log.ActionKey));
        // An unknown version id fails with a not-found exception instead of returning a result
        // with errors.
        await Assert.ThrowsAsync<ConfigurationVersionNotFoundException>(() => versionManager.ApplyAsync(999));
        // Reapplying the version with id 1, the initial one on the freshly reset tables, moves the
        // running store back to it.
        int initialVersion = Version(services, 1).Id;
        await versionManager.ApplyAsync(initialVersion);
        Assert.Equal(initialVersion, executionManager.EntityStore!.Simulation.VersionId);
    }

    [Fact]
    public async Task VersionWithValidationErrorsIsNotApplied()
    {
        await using var app = await StartAsync([], _ => { });
        IServiceProvider services = app.Services;
        int runningVersion = services.GetRequiredService<IExecutionManager>().EntityStore!.Simulation.VersionId;
        // A Settings without Site breaks its Required rule, so Version 1 no longer passes
        // validation.
        Save(services, new Settings());

        var result = await services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync();

        // Validation errors come back in the result, and neither the running version nor the
        // runtime status changes.
        Assert.True(result.HasErrors);
        Assert.Equal(runningVersion, services.GetRequiredService<IExecutionManager>().EntityStore!.Simulation.VersionId);
        Assert.Equal(RuntimeStatus.Operational, RuntimeHostTests.Runtime(app).Status);
    }

    [Fact]
    public async Task InitialVersionWithValidationErrorsStartsInMaintenance()
    {
        // Declaring Settings a singleton entity type gives the initial version validation errors,
        // so the runtime starts in maintenance instead of running it.
        await using var app = await StartAsync([], runtime => runtime.PostConfigureServices(s => s.AddSingleton(Singleton(typeof(Settings)))));

        Assert.Equal(RuntimeStatus.Maintenance, RuntimeHostTests.Runtime(app).Status);
        // No execution was started, so Stop throws.
        Assert.Throws<InvalidOperationException>(() => app.Services.GetRequiredService<IExecutionManager>().Stop());
    }

    [Fact]
    public async Task VersionHoldingASingletonTwiceFailsToLoadAndLeavesMaintenance()
    {
        // The start succeeds with Site declared singleton, so the declaration alone does not block
        // it.
        await using var app = await StartAsync([], runtime => runtime.PostConfigureServices(s => s.AddSingleton(Singleton(typeof(Site)))));
        Assert.Equal(RuntimeStatus.Operational, RuntimeHostTests.Runtime(app).Status);
        Save(app.Services, new Site());

        // Once another Site is saved, applying throws instead of returning validation errors, and
        // the runtime is left in maintenance.
        await Assert.ThrowsAsync<InvalidOperationException>(() => app.Services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync());

        Assert.Equal(RuntimeStatus.Maintenance, RuntimeHostTests.Runtime(app).Status);
    }

    [Fact]
    public async Task VersionFailingToStartIsNotLeftRunning()
    {
        var module = new RecordingModule();
        await using var app = await StartAsync([], runtime => runtime.RegisterModule("Recording", module));
        IServiceProvider services = app.Services;
        var executionManager = services.GetRequiredService<IExecutionManager>();
        // The current version, taken before the apply, is the one expected to fail to start.
        int failingVersion = services.GetRequiredService<IConfigurationVersionManager>().GetCurrent()!.Id;
        // Set only after the start, so the initial version starts normally and just the next
        // apply's start hook throws.
        module.FailOnStarted = true;

        await Assert.ThrowsAsync<InvalidOperationException>(() => services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync());

        Assert.Equal(RuntimeStatus.Maintenance, RuntimeHostTests.Runtime(app).Status);
        Assert.False(executionManager.IsStarted);
        Assert.Equal(ExecutionState.Stopped, executionManager.ExecutionState.State);
        // A task started with the version may still run: the scope is released when it ends.
        var storeManager = services.GetRequiredService<IRuntimeEntityStoreManager>();
        // Polls for up to ten seconds until asking for the failed version's store throws, which
        // shows its store was released.
        Assert.True(SpinWait.SpinUntil(() => Record.Exception(() => storeManager.GetEntityStore(failingVersion)) is InvalidOperationException,
                                       TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task EntityStoreFindsEntitiesByCriteria()
    {
        // Only Plant and ScalarTimeSeries are loaded into the store, so the Settings saved below
        // never appears in it.
        await using var app = await StartAsync([], runtime => runtime.DefineEntityTypesToLoad(typeof(Plant), typeof(ScalarTimeSeries)));
        IServiceProvider services = app.Services;
        Plant[] plants = Save(services, new Plant { Name = "North plant" }, new Plant { Name = "South plant" });
        // A Settings with its Site filled in passes validation, so the apply succeeds even though
        // its type is not loaded.
        Save(services, new Settings { Site = "x" });
        await services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync();
        var store = (IRuntimeEntityStore)services.GetRequiredService<IExecutionManager>().EntityStore!;

        // Builds empty criteria, lets the caller fill them, and runs them against the loaded
        // store.
        IEntityBase[] Find(Action<ObjectCriteria> fill)
        {
            var criteria = new ObjectCriteria();
            fill(criteria);
            return store.Find(criteria);
        }

        // Empty criteria match every loaded entity: two plants plus two series each, 2 + 4 = 6.
        Assert.Equal(6, Find(_ => { }).Length);
        Assert.Equal([plants[0].Id], Find(c => c.ObjectIds.Add(plants[0].Id)).Select(e => e.Id));
        Assert.Equal(2, Find(c => c.Types.Add(typeof(Plant))).Length);
        // Contains matches the text South only inside the second plant's name.
        Assert.Equal([plants[1].Id], Find(c => c.Properties.Add(new ObjectPropertyCriteria(nameof(Plant.Name), "South", ObjectPropertyOperatorCriteria.Contains))).Select(e => e.Id));
        // Contains on a property holding a series instead of text is not supported and throws.
        Assert.Throws<NotSupportedException>(() => Find(c => c.Properties.Add(new ObjectPropertyCriteria(nameof(Plant.Flow), null, ObjectPropertyOperatorCriteria.Contains))));
    }

    /// <summary>
    /// Writes the entities into the current configuration version through a repository that is
    /// disposed at the end, and returns them so the caller keeps their ids.
    /// </summary>
    private static T[] Save<T>(IServiceProvider services, params T[] entities) where T : EntityBase
    {
        var configuration = services.GetRequiredService<IConfigurationApplication>();
        using IConfigurationRepository repository = configuration.RepositoriesFactory.CreateConfigurationRepository(configuration.VersionManager.GetCurrent()!);
        repository.Save(entities);
        return entities;
    }

    private static ConfigurationVersion Version(IServiceProvider services, int id)
    {
        // Single throws unless exactly one version carries that id.
        return services.GetRequiredService<IConfigurationVersionManager>().Get(new ConfigurationVersionCriteria { VersionId = id }).Single();
    }

    /// <summary>
    /// Execution configuration declaring one entity type as a singleton, added by tests through
    /// PostConfigureServices.
    /// </summary>
    private static ExecutionApplicationConfiguration Singleton(Type type)
    {
        var configuration = new ExecutionApplicationConfiguration();
        configuration.SingletonEntityTypes.Add(type);
        return configuration;
    }

    public sealed class Plant : EntityBase
    {
        /// <summary>
        /// Property initializers run before this body, so both series already exist when
        /// DoubledFlow is given a Twice method reading this plant's own Flow.
        /// </summary>
        public Plant()
        {
            Id = Guid.NewGuid();
            DoubledFlow.ComputeMethod = new Twice { Source = Flow };
        }

        public ScalarTimeSeries Flow { get; set; } = new() { Id = Guid.NewGuid(), Name = "Flow" };

        public ScalarTimeSeries DoubledFlow { get; set; } = new() { Id = Guid.NewGuid(), Name = "Doubled flow" };
    }

    public sealed class Settings : EntityBase
    {
        public Settings() => Id = Guid.NewGuid();

        /// <summary>
        /// Required makes a Settings without Site fail validation.
        /// </summary>
        [Required]
        public string? Site { get; set; }
    }

    public sealed class Site : EntityBase
    {
        public Site() => Id = Guid.NewGuid();
    }

    /// <summary>
    /// Compute method with Source as its only source; it writes each source sample at the same time
    /// with twice its value.
    /// </summary>
    public sealed class Twice : ComputeMethodBase
    {
        public ScalarTimeSeries? Source { get; set; }

        public override IEnumerable<TimeSeriesBase> GetSources() => [Source!];

        public override async Task ComputeAsync(ComputeMethodContext context)
        {
            IReadOnlyList<DataSample<double>> samples = await context.GetDataSamplesAsync(Source!);

            await context.SaveDataSamplesAsync(samples.Select(sample => new DataSample<double>(sample.Time, 2 * sample.Value)).ToArray());
        }
    }
}
