using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Entities;

/// <summary>
/// A query the entity service runs over the entities of the current version.
/// </summary>
public interface IEntityQuery<out T>
{
    IEnumerable<T> Select(ReadOnlyEntitySet entities);
}
