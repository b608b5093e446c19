/*
 * Defines a pluggable strategy that asynchronously runs a time-series computation with the given
 * services, manager and options.
 */
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime.Compute;

internal interface ITimeSeriesComputeStrategy
{
    Task<ComputeResults> LaunchComputationAsync(
        IServiceProvider serviceProvider,
        RuntimeComputeManager computeManager,
        ComputeOptionsBase options);
}
