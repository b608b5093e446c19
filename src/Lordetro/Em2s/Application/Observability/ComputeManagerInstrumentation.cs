/*
 * Measures time-series computations: the constructor gets a meter from the factory and creates one
 * histogram in milliseconds, and SetComputationDuration records each duration given to it on that
 * histogram.
 */
using System.Diagnostics.Metrics;

namespace Lordetro.Em2s.Application.Observability;

/// <summary>
/// Metrics of the time-series computations. Registered as a DI singleton.
/// </summary>
public class ComputeManagerInstrumentation
{
    private const string MeterName = "Lordetro.Em2s.Compute";

    private readonly Histogram<long> computationDuration;

    public ComputeManagerInstrumentation(IMeterFactory meterFactory)
    {
        var meter = meterFactory.Create(MeterName);
        computationDuration = meter.CreateHistogram<long>("em2s.compute.duration", "ms", "Duration of a time-series computation");
    }

    public void SetComputationDuration(long milliseconds)
    {
        // Each call adds one sample with no tags, so the durations of all computations fall into a
        // single series.
        computationDuration.Record(milliseconds);
    }
}
