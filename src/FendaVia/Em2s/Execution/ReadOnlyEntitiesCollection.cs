/*
 * A read-only wrapper that forwards count, indexing, type filtering and enumeration to the list it
 * is given.
 */
using System.Collections;

namespace FendaVia.Em2s.Execution;

public class ReadOnlyEntitiesCollection : IReadOnlyEntitiesCollection
{
    private readonly IReadOnlyList<EntityBase> entities;

    public ReadOnlyEntitiesCollection(IReadOnlyList<EntityBase> entities)
    {
        ValidationHelper.IsNotNull(entities, nameof(entities));

        // The list is kept by reference, not copied, so later changes to it show through this
        // wrapper.
        this.entities = entities;
    }

    public int Count => entities.Count;

    public EntityBase this[int index] => entities[index];

    public IEnumerable<T> OfType<T>() where T : IEntityBase
    {
        // Filters by runtime type, lazily, each time the result is enumerated.
        return entities.OfType<T>();
    }

    public IEnumerator<EntityBase> GetEnumerator()
    {
        return entities.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
