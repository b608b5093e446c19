using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Computes every series that depends, directly or not, on the given input series, whose data
/// changed over the given periods.
/// </summary>
public sealed class InputTimeSeriesComputeOptions : ComputeOptionsBase
{
    public InputTimeSeriesComputeOptions(IReadOnlyList<TimeSeriesInterval> timeSeries)
    {
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

        TimeSeries = timeSeries;
    }

    public IReadOnlyList<TimeSeriesInterval> TimeSeries { get; }

    private protected override IEnumerable<TimeSeriesBase> GetTimeSeriesToCompute(ITimeSeriesDependencyGraphInternal dependencyGraph)
    {
        var reached = new HashSet<TimeSeriesBase>(ReferenceEqualityComparer.Instance);
        var pending = new Queue<TimeSeriesBase>(TimeSeries.Select(input => input.TimeSeries));

        while (pending.TryDequeue(out TimeSeriesBase? source))
        {
            foreach (TimeSeriesBase target in dependencyGraph.GetTargets(source))
            {
                if (reached.Add(target))
                {
                    pending.Enqueue(target);
                    yield return target;
                }
            }
        }
    }
}
