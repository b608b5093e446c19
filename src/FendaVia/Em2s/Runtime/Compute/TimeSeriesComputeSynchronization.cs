/*
 * Owns one process-local mutex that ExclusiveComputationScope uses to serialize computations.
 */
namespace FendaVia.Em2s.Runtime.Compute;

internal class TimeSeriesComputeSynchronization
{
    public TimeSeriesComputeSynchronization() { ComputationInProgress = new Mutex(); }

    public Mutex ComputationInProgress { get; private set; }
}
