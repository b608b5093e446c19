/*
 * Supplies, through a parameterless Create, the time-series compute strategy to run.
 */
namespace FendaVia.Em2s.Runtime.Compute;

internal interface ITimeSeriesComputeStrategyFactory
{
    ITimeSeriesComputeStrategy Create();
}
