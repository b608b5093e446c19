/*
 * The outcome of one computation, split into faulted and computed series. IsSucceeded holds only
 * when no series faulted, so an empty run, or one whose series all lack compute methods, counts as
 * succeeded.
 */
namespace FendaVia.Em2s.Execution;

public sealed class ComputeResults
{
    public ComputeResults(ComputeManagerFaultedTimeSeries[] faultedTimeSeries, ComputeManagerComputedTimeSeries[] computedTimeSeries)
    {
        ValidationHelper.AllItemsAreNotNull(faultedTimeSeries, nameof(faultedTimeSeries));
        ValidationHelper.AllItemsAreNotNull(computedTimeSeries, nameof(computedTimeSeries));

        FaultedTimeSeries = faultedTimeSeries;
        ComputedTimeSeries = computedTimeSeries;
    }

    public bool IsSucceeded => FaultedTimeSeries.Count == 0;

    public IReadOnlyList<ComputeManagerFaultedTimeSeries> FaultedTimeSeries { get; }

    public IReadOnlyList<ComputeManagerComputedTimeSeries> ComputedTimeSeries { get; }
}
