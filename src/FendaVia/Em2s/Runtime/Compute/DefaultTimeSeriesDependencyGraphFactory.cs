/*
 * Supplies the compute dependency graph by taking the entity store's own graph and casting it to
 * the internal interface. A graph that lacks that interface raises InvalidCastException on every
 * Create call.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Runtime.Compute;

[ExcludeFromCodeCoverage]
internal class DefaultTimeSeriesDependencyGraphFactory : ITimeSeriesDependencyGraphFactory
{
    public DefaultTimeSeriesDependencyGraphFactory(IEntityStore entityStore)
    {
        this.entityStore = entityStore;
    }

    public ITimeSeriesDependencyGraphInternal Create() => (ITimeSeriesDependencyGraphInternal)entityStore.TimeSeriesDependencyGraph;

    #region local fields

    private readonly IEntityStore entityStore;

    #endregion
}
