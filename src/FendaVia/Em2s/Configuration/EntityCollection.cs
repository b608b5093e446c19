using System.Collections;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// The entities a property of another entity points at, in order; enumerating it gives the
/// references to them. The store keeps their identifiers, which are resolved to the store's
/// entities when the entity holding the collection is initialized.
/// </summary>
[JsonConverter(typeof(EntityCollectionJsonConverter))]
public class EntityCollection<T> : IEnumerable<EntityReference<T>>, IEntityCollection, IResolvableEntityReference
    where T : EntityBase
{
    /// <summary>
    /// The identifiers read back from the store, until they are resolved.
    /// </summary>
    private Guid[]? storedIds;

    public EntityCollection()
    {
    }

    internal EntityCollection(Guid[] storedIds)
    {
        this.storedIds = storedIds;
    }

    public Collection<T> Collection { get; } = new();

    IEnumerable IEntityCollection.EntityReferenceCollection => this;

    /// <summary>
    /// The identifiers to store; those read back while they are not resolved yet, so an entity
    /// saved again without being initialized keeps its collection.
    /// </summary>
    internal IEnumerable<Guid> Ids => storedIds ?? Collection.Select(entity => entity.Id);

    public IEnumerator<EntityReference<T>> GetEnumerator()
    {
        return Collection.Select(entity => new EntityReference<T>(entity)).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Identifiers of entities missing from the set, or not of type <typeparamref name="T"/>,
    /// are left out.
    /// </summary>
    void IResolvableEntityReference.Resolve(ReadOnlyEntitySet entities)
    {
        if (storedIds is null)
        {
            return;
        }

        foreach (Guid id in storedIds)
        {
            if (entities.TryGet(id) is T entity)
            {
                Collection.Add(entity);
            }
        }

        storedIds = null;
    }
}
