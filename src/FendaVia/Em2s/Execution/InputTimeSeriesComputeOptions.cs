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

    /// <summary>
    /// Each series downstream of an input is computed over that input's period.
    /// </summary>
    private protected override IEnumerable<TimeSeriesInterval> GetTimeSeriesToCompute(ITimeSeriesDependencyGraphInternal dependencyGraph)
    {
        foreach (TimeSeriesInterval input in TimeSeries)
        {
            var reached = new HashSet<TimeSeriesBase>(ReferenceEqualityComparer.Instance);
            var pending = new Queue<TimeSeriesBase>([input.TimeSeries]);

            while (pending.TryDequeue(out TimeSeriesBase? source))
            {
                foreach (TimeSeriesBase target in dependencyGraph.GetTargets(source))
                {
                    if (reached.Add(target))
                    {
                        pending.Enqueue(target);
                        yield return new TimeSeriesInterval(target, input.StartTime, input.EndTime);
                    }
                }
            }
        }
    }
}
