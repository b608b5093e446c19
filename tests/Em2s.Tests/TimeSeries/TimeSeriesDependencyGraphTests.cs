/*
 * Checks the dependency graph built from an entity set of series, and the computation graphs that
 * output and input compute options build from it. The fixture is a small chain: b depends on a,
 * and c depends on b and a. Series is a bare subclass whose sources are a settable array, which
 * lets one test close a cycle after construction. CreateGraph adds the given series to a fresh
 * entity set and builds the graph from it.
 */
using System.Text.Json;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace Em2s.Tests.TimeSeries;

/// <summary>
/// The dependency graph the entity store builds at load, and the order a computation takes from it.
/// </summary>
public class TimeSeriesDependencyGraphTests
{
    private readonly Series a = new();
    private readonly Series b;
    private readonly Series c;

    public TimeSeriesDependencyGraphTests()
    {
        b = new Series(a);
        c = new Series(b, a);
    }

    [Fact]
    public void OutputComputationPlacesEachSeriesAfterItsSources()
    {
        ITimeSeriesDependencyGraphInternal graph = CreateGraph(a, b, c);

        // Sources come back in the order c declared them, b before a, and the targets of a are b
        // and c.
        Assert.Equal([b, a], graph.GetSources(c));
        Assert.Equal([b, c], graph.GetTargets(a));

        using ComputationGraph computation = new OutputTimeSeriesComputeOptions([Interval(c), Interval(b)]).BuildGraph(graph, null!, null!);

        // Asking for c before b still yields b first, because c is computed from b. a is only read
        // as a source and is not a node.
        Assert.Equal([b, c], computation.Nodes);
    }

    [Fact]
    public void InputComputationCoversEverySeriesDownstreamOfTheInputs()
    {
        ITimeSeriesDependencyGraphInternal graph = CreateGraph(a, b, c);

        using ComputationGraph computation = new InputTimeSeriesComputeOptions([Interval(a)]).BuildGraph(graph, null!, null!);

        // Starting from a covers b and c, which are both downstream of it, but not a itself.
        Assert.Equal([b, c], computation.Nodes);
    }

    [Fact]
    public void CircularDependencyIsRefused()
    {
        var first = new Series();
        var second = new Series(first);
        // Set after construction because neither series can name the other in its constructor,
        // which closes the cycle first → second → first.
        first.Sources = [second];
        ITimeSeriesDependencyGraphInternal graph = CreateGraph(first, second);

        var options = new OutputTimeSeriesComputeOptions([Interval(first)]);

        // CreateGraph accepted the cycle just above, so the refusal comes from building the
        // computation graph.
        Assert.Throws<InvalidOperationException>(() => options.BuildGraph(graph, null!, null!));
    }

    [Fact]
    public void ASeriesReadBackFromJsonKeepsItsComputeMethodAndDependsOnTheSourceOfTheSet()
    {
        var source = new ScalarTimeSeries { Id = Guid.NewGuid() };
        var target = new ScalarTimeSeries { Id = Guid.NewGuid(), ComputeMethod = new Copy { Source = source } };

        // Round-trips the series through JSON before it enters the set. The assertions then check
        // that the compute method keeps its type and that the graph links the series to the very
        // instance added to the set.
        var readBack = JsonSerializer.Deserialize<ScalarTimeSeries>(JsonSerializer.Serialize(target))!;
        ITimeSeriesDependencyGraphInternal graph = CreateGraph(source, readBack);

        Assert.IsType<Copy>(readBack.ComputeMethod);
        Assert.Same(source, graph.GetSources(readBack).Single());
    }

    private static ITimeSeriesDependencyGraphInternal CreateGraph(params TimeSeriesBase[] series)
    {
        var entities = new ReadOnlyEntitySet(new ExecutionApplicationConfiguration());

        foreach (TimeSeriesBase timeSeries in series)
        {
            entities.Add(timeSeries);
        }

        return (ITimeSeriesDependencyGraphInternal)TimeSeriesDependencyGraph.Create(entities);
    }

    private static TimeSeriesInterval Interval(TimeSeriesBase timeSeries) =>
        new(timeSeries, new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2025, 1, 2, 0, 0, 0, DateTimeKind.Utc));

    private sealed class Series : TimeSeriesBase<double>
    {
        public Series(params TimeSeriesBase[] sources)
        {
            Id = Guid.NewGuid();
            Sources = sources;
        }

        public TimeSeriesBase[] Sources { get; set; }

        /// <summary>
        /// These series have no compute method, so their sources come from this override.
        /// </summary>
        protected internal override IEnumerable<TimeSeriesBase> GetDeclaredSources() => Sources;
    }

    private sealed class Copy : ComputeMethodBase
    {
        public ScalarTimeSeries? Source { get; set; }

        public override IEnumerable<TimeSeriesBase> GetSources() => [Source!];

        public override Task ComputeAsync(ComputeMethodContext context) => Task.CompletedTask;
    }
}
