using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Entities;

/// <summary>
/// The series the target is computed from, as the version holds them; empty for a series that is
/// not computed or not in the version.
/// </summary>
internal sealed record GetComputedSeriesSourcesQuery(Guid TargetId) : IEntityQuery<TimeSeriesBase>
{
    public IEnumerable<TimeSeriesBase> Select(ReadOnlyEntitySet entities)
    {
        if (entities.TryGet(TargetId) is not TimeSeriesBase target)
        {
            return [];
        }

        // A source a compute method reads back from the store is a copy: the series of the set
        // with its id stands for it.
        return target.GetDeclaredSources()
                     .Where(source => source is not null)
                     .Select(source => entities.TryGet(source.Id) as TimeSeriesBase ?? source)
                     .Distinct<TimeSeriesBase>(ReferenceEqualityComparer.Instance);
    }
}

/// <summary>
/// The series of the version computed directly from the source.
/// </summary>
internal sealed record GetComputedSeriesTargetsQuery(Guid SourceId) : IEntityQuery<TimeSeriesBase>
{
    public IEnumerable<TimeSeriesBase> Select(ReadOnlyEntitySet entities)
    {
        return entities.OfType<TimeSeriesBase>()
                       .Where(target => target.GetDeclaredSources().Any(source => source?.Id == SourceId));
    }
}
