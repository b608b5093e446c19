/*
 * Runs real computations from end to end on the PostgreSQL store, using four series: a source with
 * saved samples, a series that doubles it, one whose method throws, and one computed from the
 * throwing one. The constructor resets the tables and wires a service container with the time
 * series store, the scheduler and the compute strategy. It then builds the dependency graph from
 * the four series and creates the compute manager over them. One test asks for a single output
 * series over an interval and reads back what was saved. The other starts from the source as input
 * and checks which series fault.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Compute;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Em2s.Tests.TimeSeries;

/// <summary>
/// Computations through RuntimeComputeManager.Compute: the scheduler task, the computation mutex,
/// the computation graph and the PostgreSQL store, with an execution context written here.
/// </summary>
[Collection("Database")]
public sealed class ComputationTests : IDisposable
{
    private static readonly DateTime T0 = new(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private readonly ScalarTimeSeries source = new() { Id = Guid.NewGuid(), Name = "source" };
    private readonly ScalarTimeSeries doubled;
    private readonly ScalarTimeSeries failing;
    private readonly ScalarTimeSeries afterFailing;
    private readonly ServiceProvider provider;
    private readonly TestExecutionContext executionContext;
    private readonly RuntimeComputeManager computeManager;
    private readonly ITimeSeriesManager timeSeriesManager;
    private readonly TimeSeriesDataContainer container;

    public ComputationTests()
    {
        TestDatabase.Reset("time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");

        // Each computed series names its source through its compute method, and afterFailing is
        // computed from failing. This gives the input test a chain two deep below the source.
        doubled = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "doubled", ComputeMethod = new Twice(source) };
        failing = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "failing", ComputeMethod = new Failing(source) };
        afterFailing = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "after failing", ComputeMethod = new Twice(failing) };

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(TestDatabase.Configuration);
        services.AddSingleton(TestDatabase.Options);
        services.AddTimeSeriesStore();
        // The lambda captures executionContext, which is assigned only after the provider is
        // built. The lambda runs when the manager is first resolved at the end of the constructor,
        // by which time the field is set, hence the null-forgiving operator.
        services.AddSingleton<ITimeSeriesManager>(p => new TimeSeriesManager(p.GetRequiredService<ITimeSeriesDataContainerManager>(),
                                                                              p.GetRequiredService<ITimeSeriesRepositoryManager>(),
                                                                              executionContext!,
                                                                              Options.Create(new TimeSeriesManagerOptions())));
        // Resolved lazily for the same reason: the context can only be created once the provider
        // exists.
        services.AddSingleton<IExecutionContext>(_ => executionContext!);
        services.AddSingleton<ILicenseInfoProvider, CheckedLicense>();
        services.AddSingleton(Options.Create(new SchedulerOptions { DelayBeforeRemovingEndedTask = TimeSpan.Zero }));
        services.AddSingleton<RuntimeScheduler>();
        // The interface resolves through the concrete registration, so both names share one
        // scheduler instance.
        services.AddSingleton<IRuntimeScheduler>(p => p.GetRequiredService<RuntimeScheduler>());
        services.AddSingleton<TimeSeriesComputeSynchronization>();
        services.AddSingleton<TimeSeriesSynchronizedComputationStrategy>();
        services.AddSingleton<ITimeSeriesComputeStrategyFactory, TimeSeriesComputeStrategyFactory>();
        provider = services.BuildServiceProvider();
        // The version id 1 also becomes the simulation's id, and the data container below is taken
        // from that simulation.
        executionContext = new TestExecutionContext(provider, 1);

        var entities = new ReadOnlyEntitySet(new ExecutionApplicationConfiguration());
        new[] { source, doubled, failing, afterFailing }.ForEach(entities.Add);
        // Built once here and handed to the compute manager through GraphFactory, whose Create
        // returns this same instance every time.
        var dependencyGraph = (ITimeSeriesDependencyGraphInternal)TimeSeriesDependencyGraph.Create(entities);

        computeManager = new RuntimeComputeManager(executionContext,
                                                   provider.GetRequiredService<ITimeSeriesComputeStrategyFactory>(),
                                                   provider,
                                                   NullLogger<RuntimeComputeManager>.Instance,
                                                   Options.Create(new DgmlOptions()),
                                                   new GraphFactory(dependencyGraph));
        timeSeriesManager = provider.GetRequiredService<ITimeSeriesManager>();
        // The tests save the source samples and read the results through this container.
        container = provider.GetRequiredService<ITimeSeriesDataContainerManager>().GetDataContainer(executionContext.Simulation);
    }

    public void Dispose()
    {
        provider.Dispose();
    }

    [Fact]
    public async Task ASeriesIsComputedFromItsSourceAndItsSamplesSaved()
    {
        await SaveSourceAsync();

        // Output options name the series to produce, here doubled over one hour from T0, and
        // Compute returns the results directly.
        ComputeResults results = computeManager.Compute(new OutputTimeSeriesComputeOptions([new TimeSeriesInterval(doubled, T0, T0.AddHours(1))]));

        // The source holds 1, 2 and 3 at 0h, 1h and 2h, so doubling gives 2 and 4 inside the
        // computed hour. A 6 at 2h would appear in this two-hour read only if that hour had been
        // computed.
        IReadOnlyList<TimeSeriesDataSamples<double>> saved = await timeSeriesManager.GetDataSamplesAsync<double>(
            [doubled], new IntervalTimeSeriesQuery(T0, T0.AddHours(2)), container);
        Assert.True(results.IsSucceeded);
        Assert.Equal([doubled], results.ComputedTimeSeries.Select(computed => computed.TimeSeries));
        Assert.Equal(ComputationState.Computed, computeManager.State.State);
        // Only the requested period is computed: the source's sample at 2h is not.
        Assert.Equal([(T0, 2d), (T0.AddHours(1), 4d)], saved[0].DataSamples.Select(sample => (sample.Time, sample.Value)));
    }

    [Fact]
    public async Task AThrowingMethodFaultsItsSeriesAndTheSeriesComputedFromItWhileTheOthersAreComputed()
    {
        await SaveSourceAsync();

        // Input options start from the source over two hours and cover the series computed from
        // it: doubled, failing and afterFailing.
        ComputeResults results = computeManager.Compute(new InputTimeSeriesComputeOptions([new TimeSeriesInterval(source, T0, T0.AddHours(2))]));

        Assert.Equal([doubled], results.ComputedTimeSeries.Select(computed => computed.TimeSeries));
        // afterFailing is faulted because it is computed from failing, and failing comes first in
        // the list, which is why FaultedTimeSeries[0] carries the thrown message.
        Assert.Equal([failing.Id, afterFailing.Id], results.FaultedTimeSeries.Select(faulted => faulted.Id));
        Assert.Equal("boom", results.FaultedTimeSeries[0].Exception.Message);
        // The overall state is Failed even though doubled was computed.
        Assert.Equal(ComputationState.Failed, computeManager.State.State);
    }

    private Task SaveSourceAsync()
    {
        return timeSeriesManager.SaveDataSamplesAsync(
            [new TimeSeriesDataSamples<double>(source, [new(T0, 1), new(T0.AddHours(1), 2), new(T0.AddHours(2), 3)])], container);
    }

    /// <summary>
    /// Reads the source samples the context supplies and saves each value doubled at the same time.
    /// GetSources is what ties the series to its source in the dependency graph.
    /// </summary>
    private sealed class Twice(ScalarTimeSeries source) : ComputeMethodBase
    {
        public override IEnumerable<TimeSeriesBase> GetSources() => [source];

        public override async Task ComputeAsync(ComputeMethodContext context)
        {
            IReadOnlyList<DataSample<double>> samples = await context.GetDataSamplesAsync(source);

            await context.SaveDataSamplesAsync(samples.Select(sample => new DataSample<double>(sample.Time, 2 * sample.Value)).ToArray());
        }
    }

    private sealed class Failing(ScalarTimeSeries source) : ComputeMethodBase
    {
        public override IEnumerable<TimeSeriesBase> GetSources() => [source];

        /// <summary>
        /// Throws at the call itself, before any task is returned, with the message the second test
        /// checks.
        /// </summary>
        public override Task ComputeAsync(ComputeMethodContext context) => throw new InvalidOperationException("boom");
    }

    private sealed class GraphFactory(ITimeSeriesDependencyGraphInternal graph) : ITimeSeriesDependencyGraphFactory
    {
        public ITimeSeriesDependencyGraphInternal Create() => graph;
    }

    /// <summary>
    /// Reports a checked license status; reading License throws.
    /// </summary>
    private sealed class CheckedLicense : ILicenseInfoProvider
    {
        public LicenseStatus Status => LicenseStatus.Checked;

        public FendaVia.Em2s.Licensing.License License => throw new NotSupportedException();
    }
}
