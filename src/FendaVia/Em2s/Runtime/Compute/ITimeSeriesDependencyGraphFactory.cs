/*
 * Builds a new internal time-series dependency graph through a parameterless Create call.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Runtime.Compute;

internal interface ITimeSeriesDependencyGraphFactory
{
    ITimeSeriesDependencyGraphInternal Create();
}
