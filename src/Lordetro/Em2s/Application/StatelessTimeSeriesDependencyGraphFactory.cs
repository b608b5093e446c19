/*
 * Returns the one injected StatelessTimeSeriesDependencyGraph on every Create call instead of
 * building a new graph, so all callers share that instance and its per-version source cache.
 */
using FendaVia.Em2s.Runtime.Compute;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application;

internal class StatelessTimeSeriesDependencyGraphFactory : ITimeSeriesDependencyGraphFactory
{
    private readonly StatelessTimeSeriesDependencyGraph statelessTimeSeriesDependencyGraph;

    public StatelessTimeSeriesDependencyGraphFactory(StatelessTimeSeriesDependencyGraph statelessTimeSeriesDependencyGraph)
    {
        this.statelessTimeSeriesDependencyGraph = statelessTimeSeriesDependencyGraph;
    }

    public ITimeSeriesDependencyGraphInternal Create()
    {
        return statelessTimeSeriesDependencyGraph;
    }
}
