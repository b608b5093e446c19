/*
 * Fills in source data for input-time-series compute options: for each listed time series it looks
 * up its sources in the dependency graph and initializes the series with them. Every option type
 * is returned as the same instance, and types other than input options are passed through
 * untouched.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application;

public class StatelessComputeOptionsBaseEnricher : IComputeOptionsBaseEnricher
{
    public ComputeOptionsBase Enrich(ComputeOptionsBase options, ITimeSeriesDependencyGraph timeSeriesDependencyGraph)
    {
        if (options is not InputTimeSeriesComputeOptions inputTimeSeriesComputeOptions)
        {
            return options;
        }

        foreach (var inputTimeSeries in inputTimeSeriesComputeOptions.TimeSeries)
        {
            var timeSeries = inputTimeSeries.TimeSeries;
            var sourceTimeSeries = timeSeriesDependencyGraph.GetSources(timeSeries);
            timeSeries.Initialize(sourceTimeSeries);
        }

        return options;
    }
}
