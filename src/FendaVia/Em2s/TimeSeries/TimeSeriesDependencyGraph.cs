/*
 * Create builds two reference-keyed lookups over the series of an entity set, all at once. One
 * maps each series to its dependencies on its sources; the other maps each source to the
 * dependencies of the series computed from it. Create fills both from GetDeclaredSources and then
 * turns the successor lists into arrays. Queries afterwards only read these dictionaries and
 * return empty lists for a series not found.
 */
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// The source/target links between the time series of one entity set, as the series declare
/// them when the graph is built; later changes to a series are not seen.
/// </summary>
internal sealed class TimeSeriesDependencyGraph : ITimeSeriesDependencyGraphInternal
{
    private readonly Dictionary<TimeSeriesBase, TimeSeriesDependency[]> predecessors;
    private readonly Dictionary<TimeSeriesBase, TimeSeriesDependency[]> successors;

    private TimeSeriesDependencyGraph(
        Dictionary<TimeSeriesBase, TimeSeriesDependency[]> predecessors,
        Dictionary<TimeSeriesBase, TimeSeriesDependency[]> successors)
    {
        this.predecessors = predecessors;
        this.successors = successors;
    }

    public static ITimeSeriesDependencyGraph Create(ReadOnlyEntitySet entities)
    {
        ValidationHelper.IsNotNull(entities, nameof(entities));

        // Reference equality keys the maps, so lookups need the very instance that was registered,
        // whatever Equals the entities define.
        var predecessors = new Dictionary<TimeSeriesBase, TimeSeriesDependency[]>(ReferenceEqualityComparer.Instance);
        var successors = new Dictionary<TimeSeriesBase, List<TimeSeriesDependency>>(ReferenceEqualityComparer.Instance);

        // Every series of the set gets a predecessor entry, which is empty when it declares no
        // sources.
        foreach (TimeSeriesBase target in entities.OfType<TimeSeriesBase>())
        {
            // A source read back from the configuration store inside a compute method is a copy:
            // the series of the set with its id stands for it.
            TimeSeriesDependency[] dependencies = target.GetDeclaredSources()
                                                        .Where(source => source is not null)
                                                        .Select(source => entities.TryGet(source.Id) as TimeSeriesBase ?? source)
                                                        .Distinct<TimeSeriesBase>(ReferenceEqualityComparer.Instance)
                                                        .Select(source => new TimeSeriesDependency(source, target, target.ComputeMethodInternal))
                                                        .ToArray();

            // After Distinct, sources declared as A, A, B yield two dependencies, A and B, so each
            // source appears once here and once in its successor list.
            predecessors[target] = dependencies;

            foreach (TimeSeriesDependency dependency in dependencies)
            {
                // A source not found in the set still gets a successor entry here, keyed by the
                // declared instance, but it has no predecessor entry.
                if (!successors.TryGetValue(dependency.Source, out List<TimeSeriesDependency>? targets))
                {
                    successors[dependency.Source] = targets = new();
                }

                targets.Add(dependency);
            }
        }

        var successorArrays = new Dictionary<TimeSeriesBase, TimeSeriesDependency[]>(ReferenceEqualityComparer.Instance);

        foreach ((TimeSeriesBase source, List<TimeSeriesDependency> targets) in successors)
        {
            // The lists are copied into arrays so that the graph keeps fixed collections after
            // Create.
            successorArrays[source] = targets.ToArray();
        }

        return new TimeSeriesDependencyGraph(predecessors, successorArrays);
    }

    public IReadOnlyList<TimeSeriesBase> GetSources(TimeSeriesBase target)
    {
        // Builds a new array on each call, with the sources in the order of their first
        // declaration.
        return GetPredecessors(target).Select(dependency => dependency.Source).ToArray();
    }

    public IReadOnlyList<TimeSeriesBase> GetTargets(TimeSeriesBase source)
    {
        return GetSuccessors(source).Select(dependency => dependency.Target).ToArray();
    }

    public IReadOnlyList<TimeSeriesDependency> GetSuccessors(TimeSeriesBase timeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        // GetValueOrDefault gives null for an unknown series, and the null is replaced by an empty
        // list.
        return successors.GetValueOrDefault(timeSeries) ?? [];
    }

    public IReadOnlyList<TimeSeriesDependency> GetPredecessors(TimeSeriesBase timeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        return predecessors.GetValueOrDefault(timeSeries) ?? [];
    }
}
