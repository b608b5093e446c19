using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Completes the options of each computation before it is launched.
/// </summary>
public interface IComputeOptionsBaseEnricher
{
    ComputeOptionsBase Enrich(ComputeOptionsBase options, ITimeSeriesDependencyGraph timeSeriesDependencyGraph);
}
