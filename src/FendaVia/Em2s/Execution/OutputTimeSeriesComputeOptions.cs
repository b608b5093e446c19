/*
 * Options that name the exact series and periods to compute.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Computes the given series over the given periods.
/// </summary>
public sealed class OutputTimeSeriesComputeOptions : ComputeOptionsBase
{
    public OutputTimeSeriesComputeOptions(IReadOnlyList<TimeSeriesInterval> timeSeries)
    {
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

        TimeSeries = timeSeries;
    }

    public IReadOnlyList<TimeSeriesInterval> TimeSeries { get; }

    private protected override IEnumerable<TimeSeriesInterval> GetTimeSeriesToCompute(ITimeSeriesDependencyGraphInternal dependencyGraph)
    {
        // The list is returned as given and the graph is not consulted. No downstream series are
        // added and entries are not deduplicated, unlike the input options, which walk to each
        // target.
        return TimeSeries;
    }
}
