using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// The series one computation covers, each after every series of the graph it depends on,
/// directly or through series outside the graph, and the period each is computed over.
/// </summary>
internal sealed class ComputationGraph : IDisposable
{
    private readonly Dictionary<TimeSeriesBase, TimeSeriesInterval> intervals;

    private ComputationGraph(IReadOnlyList<TimeSeriesBase> nodes, Dictionary<TimeSeriesBase, TimeSeriesInterval> intervals)
    {
        Nodes = nodes;
        this.intervals = intervals;
    }

    public IReadOnlyList<TimeSeriesBase> Nodes { get; }

    /// <summary>
    /// A series given more than once is computed once, from the earliest start to the latest end
    /// of its periods.
    /// </summary>
    /// <exception cref="InvalidOperationException">A series depends on itself.</exception>
    public static ComputationGraph Create(IEnumerable<TimeSeriesInterval> timeSeriesToCompute, ITimeSeriesDependencyGraphInternal dependencyGraph)
    {
        var intervals = new Dictionary<TimeSeriesBase, TimeSeriesInterval>(ReferenceEqualityComparer.Instance);
        var requested = new List<TimeSeriesBase>();

        foreach (TimeSeriesInterval interval in timeSeriesToCompute)
        {
            if (intervals.TryGetValue(interval.TimeSeries, out TimeSeriesInterval? known))
            {
                intervals[interval.TimeSeries] = new TimeSeriesInterval(interval.TimeSeries,
                                                                        Min(known.StartTime, interval.StartTime),
                                                                        Max(known.EndTime, interval.EndTime));
            }
            else
            {
                intervals[interval.TimeSeries] = interval;
                requested.Add(interval.TimeSeries);
            }
        }

        // false while the series' sources are being visited, true once it is placed.
        var visited = new Dictionary<TimeSeriesBase, bool>(ReferenceEqualityComparer.Instance);
        var ordered = new List<TimeSeriesBase>(requested.Count);

        void Visit(TimeSeriesBase timeSeries)
        {
            if (visited.TryGetValue(timeSeries, out bool isPlaced))
            {
                if (!isPlaced)
                {
                    throw new InvalidOperationException($"The time series '{timeSeries.Name}' ({timeSeries.Id}) depends on itself.");
                }

                return;
            }

            visited[timeSeries] = false;

            foreach (TimeSeriesDependency dependency in dependencyGraph.GetPredecessors(timeSeries))
            {
                Visit(dependency.Source);
            }

            visited[timeSeries] = true;

            if (intervals.ContainsKey(timeSeries))
            {
                ordered.Add(timeSeries);
            }
        }

        requested.ForEach(Visit);

        return new ComputationGraph(ordered, intervals);
    }

    /// <summary>
    /// Runs the compute method of each series that has one, in order, and saves its samples in the
    /// data container of the context's simulation. A series whose method throws is faulted, and so
    /// is every series computed from it; the others go on. Series without a compute method are
    /// left out of the results.
    /// </summary>
    public ComputeResults Compute(ComputeManagerContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        IExecutionContext executionContext = context.ExecutionContext;
        var timeSeriesManager = executionContext.GetService<ITimeSeriesManager>();
        TimeSeriesDataContainer dataContainer = executionContext.GetService<ITimeSeriesDataContainerManager>()
                                                                .GetDataContainer(executionContext.Simulation);
        CancellationToken cancellationToken = context.Options.CancellationToken;

        var faulted = new List<ComputeManagerFaultedTimeSeries>();
        var computed = new List<ComputeManagerComputedTimeSeries>();
        var notComputed = new HashSet<TimeSeriesBase>(ReferenceEqualityComparer.Instance);

        for (int i = 0; i < Nodes.Count; i++)
        {
            context.Options.Progress.Report(i, Nodes.Count);

            TimeSeriesBase timeSeries = Nodes[i];

            if (timeSeries.ComputeMethodInternal is not { } computeMethod)
            {
                continue;
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                TimeSeriesBase? faultedSource = context.DependencyGraph.GetSources(timeSeries).FirstOrDefault(notComputed.Contains);

                if (faultedSource is not null)
                {
                    throw new InvalidOperationException($"The time series was not computed because its source '{faultedSource.Name}' ({faultedSource.Id}) was not.");
                }

                TimeSeriesInterval interval = intervals[timeSeries];
                var methodContext = new ComputeMethodContext(timeSeriesManager, dataContainer, timeSeries, interval.StartTime, interval.EndTime, cancellationToken);

                AsyncHelper.RunSynchronously(() => computeMethod.ComputeAsync(methodContext));
                computed.Add(new ComputeManagerComputedTimeSeries(timeSeries));
            }
            catch (Exception exception)
            {
                notComputed.Add(timeSeries);
                faulted.Add(new ComputeManagerFaultedTimeSeries(timeSeries, exception));
            }
        }

        context.Options.Progress.Report(1);

        return new ComputeResults(faulted.ToArray(), computed.ToArray());
    }

    public void Dispose()
    {
    }

    private static DateTime Min(DateTime first, DateTime second) => first <= second ? first : second;

    private static DateTime Max(DateTime first, DateTime second) => first >= second ? first : second;
}
