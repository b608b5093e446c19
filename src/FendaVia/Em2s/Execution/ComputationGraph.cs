using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// The series one computation covers, each after every series of the graph it depends on,
/// directly or through series outside the graph.
/// </summary>
internal sealed class ComputationGraph : IDisposable
{
    private ComputationGraph(IReadOnlyList<TimeSeriesBase> nodes)
    {
        Nodes = nodes;
    }

    public IReadOnlyList<TimeSeriesBase> Nodes { get; }

    /// <exception cref="InvalidOperationException">A series depends on itself.</exception>
    public static ComputationGraph Create(IEnumerable<TimeSeriesBase> timeSeriesToCompute, ITimeSeriesDependencyGraphInternal dependencyGraph)
    {
        List<TimeSeriesBase> requested = timeSeriesToCompute.Distinct<TimeSeriesBase>(ReferenceEqualityComparer.Instance).ToList();
        var requestedSet = new HashSet<TimeSeriesBase>(requested, ReferenceEqualityComparer.Instance);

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

            if (requestedSet.Contains(timeSeries))
            {
                ordered.Add(timeSeries);
            }
        }

        requested.ForEach(Visit);

        return new ComputationGraph(ordered);
    }

    /// <summary>
    /// Computing values is not written yet: the series are returned neither computed nor faulted.
    /// </summary>
    public ComputeResults Compute(ComputeManagerContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        return new ComputeResults([], []);
    }

    public void Dispose()
    {
    }
}
