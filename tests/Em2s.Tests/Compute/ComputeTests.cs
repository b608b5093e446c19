/*
 * Tests computation through the runtime host. A test entity is saved into the current
 * configuration version and applied, and samples are written and read through the current
 * execution context's time series manager. Results produced in the background are polled with
 * EventuallyAsync. Plant and Station hold scalar series; Sum and RunningTotal are minimal
 * instantaneous and recurrent compute methods; ConnectorSource and ManualSource supply the default
 * values for the first samples.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Foundation;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Compute;

/// <summary>
/// Scheduled recomputations, default values and seeded samples through the program's host, with
/// entity and compute method types a module would define.
/// </summary>
[Collection("Database")]
public class ComputeTests
{
    public ComputeTests()
    {
        // Clears the configuration, simulation and time series tables, so each test starts with no
        // versions or stored samples.
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
    }

    [Fact]
    public async Task PeriodicComputationRecomputesRegisteredSeriesUpToTheCurrentHour()
    {
        // Forces periodic computation on with an hourly period, so the scheduler recomputes the
        // registered state-duration series.
        await using var app = await StartAsync(["--Em2s:ComputationOptions:PeriodicComputations:ForcePeriodicComputations=true",
                                                "--Em2s:ComputationOptions:PeriodicComputations:RecomputationPeriod=01:00:00"], _ => { });
        DateTime now = DateTime.UtcNow;
        // t0 is three whole hours before the start of the current hour, so three complete hourly
        // periods lie before now.
        DateTime t0 = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc).AddHours(-3);
        var plant = new Plant();
        // The state is 1 from t0 to t0+30 min, 0 until t0+90 min, then 1 again.
        await SaveSamplesAsync(app, plant.State, (t0, 1), (t0.AddMinutes(30), 0), (t0.AddMinutes(90), 1));
        // A wrong duration at t0, which the recomputation must replace.
        await SaveSamplesAsync(app, plant.Duration, (t0, -1));

        await ApplyAsync(app, plant);

        // Polls until the three hourly duration samples exist.
        var durations = await EventuallyAsync(() => ReadAsync(app, plant.Duration, t0, now), samples => samples.Length == 3);
        // Trace: the first hour is in state 1 for its first 30 min, giving 1800 s. The second is 0
        // until 90 min and then 1, giving 1800 s. The third is all 1, giving 3600 s.
        Assert.Equal([(t0, 1800.0), (t0.AddHours(1), 1800.0), (t0.AddHours(2), 3600.0)], durations);
    }

    [Fact]
    public void RecomputationPeriodsTheSchedulerCannotFollowAreRefused()
    {
        // Each of these periods must make registration throw NotSupportedException.
        foreach (string period in new[] { "1.02:00:00", "00:30:00", "2.00:00:00", "05:00:00" })
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection([
                new("Em2s:ComputationOptions:PeriodicComputations:ForcePeriodicComputations", "true"),
                new("Em2s:ComputationOptions:PeriodicComputations:RecomputationPeriod", period)]).Build();

            // The exception comes from registration alone, before any host is built.
            Assert.Throws<NotSupportedException>(() => new RuntimeInitializationContext(new ServiceCollection(), configuration).RegisterComputeMethodsToSchedule());
        }
    }

    [Fact]
    public async Task NewComputeMethodsGetTheExtensionOfTheSettingsExceptStateDurationsAlwaysExtended()
    {
        // Plant is registered as a singleton entity type, so the initial version holds one Plant
        // created by the runtime.
        var singletons = new ExecutionApplicationConfiguration();
        singletons.SingletonEntityTypes.Add(typeof(Plant));

        await using var app = await StartAsync(["--Em2s:ComputationOptions:DefaultExtendPreviousValue=false"],
                                               runtime => runtime.PostConfigureServices(services => services.AddSingleton(singletons)));

        var configuration = app.Services.GetRequiredService<IConfigurationApplication>();
        // Version 1 is the initial version, which holds the auto-created singleton.
        ConfigurationVersion initial = configuration.VersionManager.Get(new ConfigurationVersionCriteria { VersionId = 1 }).Single();
        using IConfigurationRepository repository = configuration.RepositoriesFactory.CreateConfigurationRepository(initial);
        var plant = repository.Get(new ObjectCriteria()).OfType<Plant>().Single();
        // The setting is off, yet the state-duration method still extends previous values.
        Assert.True(((PeriodicStateDurationComputeMethod)plant.Duration.ComputeMethod!).ExtendPreviousValue);
        // The Plant constructor set BaseExtendPreviousValue to true, but it reads false here, so
        // the setting's value replaced it.
        Assert.False(((Sum)plant.Sum.ComputeMethod!).BaseExtendPreviousValue);
    }

    [Fact]
    public async Task FirstSamplesAreSeededFromTheSourceDefaultsAndComputed()
    {
        await using var app = await StartAsync([], _ => { });
        var station = new Station();
        // The connector source defaults to 5, and its first acquisition reaches back one hour. The
        // manual source defaults to 3.
        station.Acquired.Source = new ConnectorSource { SourceDefaultValue = 5, DataConnector = new Connector { FirstAcquisitionStrategy = { Depth = TimeSpan.FromHours(1) } } };
        station.Manual.Source = new ManualSource { SourceDefaultValue = 3 };
        // Lower bound for the seeded acquisition time: now minus one hour, with two seconds of
        // slack.
        DateTime before = DateTime.UtcNow.AddHours(-1).AddSeconds(-2);

        await ApplyAsync(app, station);

        // Sum extends previous values, so it is computed once from the two seeds.
        var sums = await EventuallyAsync(() => ReadAsync(app, station.Sum, DateTime.UnixEpoch, DateTime.UtcNow), samples => samples.Length == 1);
        var acquired = Assert.Single(await ReadAsync(app, station.Acquired, DateTime.UnixEpoch, DateTime.UtcNow));
        // The acquired seed lies one hour before application time, matching the connector's
        // first-acquisition depth.
        Assert.InRange(acquired.Time, before, DateTime.UtcNow.AddHours(-1));
        Assert.Equal(5, acquired.Value);
        // The manual seed is placed at the Unix epoch.
        Assert.Equal([(DateTime.UnixEpoch, 3.0)], await ReadAsync(app, station.Manual, DateTime.UnixEpoch, DateTime.UtcNow));
        // 5 + 3 = 8 at the acquired time, the first instant at which both inputs have a value once
        // the epoch manual value is extended.
        Assert.Equal([(acquired.Time, 8.0)], sums);
        // StrictSum does not extend, and the two inputs never share a timestamp, so it produces no
        // sample.
        Assert.Empty(await ReadAsync(app, station.StrictSum, DateTime.UnixEpoch, DateTime.UtcNow));

        DateTime next = acquired.Time.AddHours(1);
        // A second acquired value of 2, one hour after the seed.
        await SaveSamplesAsync(app, station.Acquired, (next, 2));
        IExecutionContext context = app.Services.GetRequiredService<IExecutionManager>().CurrentContext!;
        var total = (ScalarTimeSeries)context.EntityStore.GetEntityById(station.Total.Id);
        // Computes Total directly on the execution context for the single instant next, instead of
        // waiting for the scheduler.
        Assert.True(context.ComputeManager.Compute(new OutputTimeSeriesComputeOptions([new TimeSeriesInterval(total, next, next)])).IsSucceeded);
        // The running total goes from the seed 5 to 5 + 2 = 7 at next.
        Assert.Equal([(acquired.Time, 5.0), (next, 7.0)], await ReadAsync(app, station.Total, DateTime.UnixEpoch, DateTime.UtcNow));
    }

    private static async Task ApplyAsync(WebApplication app, EntityBase entity)
    {
        var configuration = app.Services.GetRequiredService<IConfigurationApplication>();
        using (IConfigurationRepository repository = configuration.RepositoriesFactory.CreateConfigurationRepository(configuration.VersionManager.GetCurrent()!))
        {
            repository.Save([entity]);
        }

        // Fails the test if applying reports errors.
        Assert.False((await app.Services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync()).HasErrors);
    }

    private static Task SaveSamplesAsync(WebApplication app, ScalarTimeSeries series, params (DateTime Time, double Value)[] samples)
    {
        IExecutionContext context = app.Services.GetRequiredService<IExecutionManager>().CurrentContext!;

        // Samples are stored in the data container of the current context's simulation.
        return context.GetService<ITimeSeriesManager>().SaveDataSamplesAsync(
            [new TimeSeriesDataSamples<double>(series, samples.Select(s => new DataSample<double>(s.Time, s.Value)).ToArray())],
            app.Services.GetRequiredService<ITimeSeriesDataContainerManager>().GetDataContainer(context.Simulation));
    }

    private static async Task<(DateTime Time, double Value)[]> ReadAsync(WebApplication app, ScalarTimeSeries series, DateTime start, DateTime end)
    {
        IExecutionContext context = app.Services.GetRequiredService<IExecutionManager>().CurrentContext!;
        var read = await context.GetService<ITimeSeriesManager>().GetDataSamplesAsync(
            [series], new IntervalTimeSeriesQuery(start, end), app.Services.GetRequiredService<ITimeSeriesDataContainerManager>().GetDataContainer(context.Simulation));

        // Only one series is queried, so its samples are at index 0.
        return read[0].DataSamples.Select(s => (s.Time, s.Value)).ToArray();
    }

    private static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> isDone)
    {
        T value = await read();

        // Re-reads every 50 ms, up to 200 times (about ten seconds). The last value is returned
        // even if it never satisfies isDone, leaving the failure to the caller's assertion.
        for (int i = 0; i < 200 && !isDone(value); i++)
        {
            await Task.Delay(50);
            value = await read();
        }

        return value;
    }

    /// <summary>
    /// Each series gets a fresh id, so entities from different tests never collide.
    /// </summary>
    private static ScalarTimeSeries Series(string name) => new() { Id = Guid.NewGuid(), Name = name };

    public sealed class Plant : EntityBase
    {
        public Plant()
        {
            Id = Guid.NewGuid();
            Duration.ComputeMethod = new PeriodicStateDurationComputeMethod { Source = State, State = 1 };
            Sum.ComputeMethod = new Sum { A = State, B = State, BaseExtendPreviousValue = true };
        }

        public ScalarTimeSeries State { get; set; } = Series("State");

        public ScalarTimeSeries Duration { get; set; } = Series("Duration");

        public ScalarTimeSeries Sum { get; set; } = Series("Sum");
    }

    public sealed class Station : EntityBase
    {
        public Station()
        {
            Id = Guid.NewGuid();
            Sum.ComputeMethod = new Sum { A = Acquired, B = Manual, BaseExtendPreviousValue = true };
            StrictSum.ComputeMethod = new Sum { A = Acquired, B = Manual };
            Total.ComputeMethod = new RunningTotal { Input = Acquired };
        }

        public ScalarTimeSeries Acquired { get; set; } = Series("Acquired");

        public ScalarTimeSeries Manual { get; set; } = Series("Manual");

        public ScalarTimeSeries Sum { get; set; } = Series("Sum");

        public ScalarTimeSeries StrictSum { get; set; } = Series("Strict sum");

        public ScalarTimeSeries Total { get; set; } = Series("Total");
    }

    public sealed class ConnectorSource : TimeSeriesSourceBase, IDataConnectorTimeSeriesSource
    {
        public Connector? DataConnector { get; set; }
    }

    public sealed class ManualSource : TimeSeriesSourceBase
    {
    }

    public sealed class Sum : InstantaneousComputeMethodBase<double>
    {
        public ScalarTimeSeries? A { get; set; }

        public ScalarTimeSeries? B { get; set; }

        protected override IReadOnlyList<TimeSeriesBase<double>> GetInputs() => [A!, B!];

        /// <summary>
        /// Adds the input values at each instant.
        /// </summary>
        protected override double Compute(IReadOnlyList<double> values) => values.Sum();
    }

    public sealed class RunningTotal : RecurrentComputeMethodBase<double>
    {
        public ScalarTimeSeries? Input { get; set; }

        protected override IReadOnlyList<TimeSeriesBase<double>> GetInputs() => [Input!];

        /// <summary>
        /// The previous total, or 0 for the first sample, plus the current input value.
        /// </summary>
        protected override double Compute(DataSample<double>? previous, IReadOnlyList<double> values) => (previous?.Value ?? 0) + values[0];
    }
}
