using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application;

/// <summary>
/// Dependency graph that resolves its services from the provider on each call and caches only the
/// sources of computed series.
/// </summary>
internal class StatelessTimeSeriesDependencyGraph : ITimeSeriesDependencyGraphInternal
{
    private readonly IServiceProvider serviceProvider;

    ///<remarks>
    /// Version Id => Target Id => Sources
    /// The calculation of the sources load all sources and targets from the database.
    /// This can affect the perfomance to compute a graph. Specially in simulations.
    /// In simulation the sources are constant. So the target compuation is were we have the most gain in performance. We consider the sources to remain constant.
    /// </remarks>
    private readonly ConcurrentDictionary<int, ConcurrentDictionary<Guid, IReadOnlyList<TimeSeriesBase>>> cacheTimeSeriesSources = new();

    public StatelessTimeSeriesDependencyGraph(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    private IEntityService EntityService => serviceProvider.GetRequiredService<IEntityService>();

    public IReadOnlyList<TimeSeriesBase> GetSources(TimeSeriesBase target)
    {
        return GetComputedSeriesSources(target.Id);
    }

    public IReadOnlyList<TimeSeriesBase> GetTargets(TimeSeriesBase source)
    {
        return EntityService.FindSync(new GetComputedSeriesTargetsQuery(source.Id));
    }

    /// <summary>
    /// Targets are queried fresh on every call. Each target is initialised with its sources before
    /// its compute method is read, and targets left without a compute method are dropped from the
    /// result.
    /// </summary>
    public IReadOnlyList<TimeSeriesDependency> GetSuccessors(TimeSeriesBase timeSeries)
    {
        var result = new List<TimeSeriesDependency>();
        var targets = EntityService.FindSync(new GetComputedSeriesTargetsQuery(timeSeries.Id));
        foreach (TimeSeriesBase target in targets)
        {
            IReadOnlyList<TimeSeriesBase> sources = GetSources(target);
            target.Initialize(sources);

            // This is not only for compute lenient or not. It's also for the graph to ignore time series which are not valid.
            if (target.ComputeMethodInternal is not null)
            {
                result.Add(new TimeSeriesDependency(timeSeries, target, target.ComputeMethodInternal));
            }
        }

        return result;
    }

    /// <summary>
    /// A series without a compute method is not computed, so it has no predecessors.
    /// </summary>
    public IReadOnlyList<TimeSeriesDependency> GetPredecessors(TimeSeriesBase timeSeries)
    {
        if (timeSeries.ComputeMethodInternal is null)
        {
            return Array.Empty<TimeSeriesDependency>();
        }

        var sources = GetComputedSeriesSources(timeSeries.Id);
        return sources
            .Select(t => new TimeSeriesDependency(t, timeSeries, timeSeries.ComputeMethodInternal))
            .ToArray();
    }

    /// <summary>
    /// The cache is keyed by current version id, then by target id, and entries are never evicted.
    /// A target's sources are loaded at most once per version, so later source changes within that
    /// version are not seen. This method requires the application context to have a current
    /// version.
    /// </summary>
    private IReadOnlyList<TimeSeriesBase> GetComputedSeriesSources(Guid timeSeriesId)
    {
        var version = serviceProvider.GetRequiredService<IApplicationContext>();
        return cacheTimeSeriesSources
            .GetOrAdd(version.Version!.Id, new ConcurrentDictionary<Guid, IReadOnlyList<TimeSeriesBase>>())
            .GetOrAdd(timeSeriesId, id => EntityService.FindSync(new GetComputedSeriesSourcesQuery(id)));
    }
}
