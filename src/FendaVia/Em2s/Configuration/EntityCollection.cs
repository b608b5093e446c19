using System.Collections;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// The entities a property of another entity points at, in order; enumerating it gives the
/// references to them.
/// </summary>
public class EntityCollection<T> : IEnumerable<EntityReference<T>>, IEntityCollection
    where T : EntityBase
{
    public Collection<T> Collection { get; } = new();

    IEnumerable IEntityCollection.EntityReferenceCollection => this;

    public IEnumerator<EntityReference<T>> GetEnumerator()
    {
        return Collection.Select(entity => new EntityReference<T>(entity)).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
