/*
 * Entity storage guarded by one lock. A list keeps insertion order, a dictionary indexes entities
 * by id, and a concurrent cache holds per-type arrays built on demand. Add updates both indexes
 * and clears the cache. GetAll and OfType read through the cache, while enumeration copies the
 * list under the lock.
 */
using System.Collections;
using System.Collections.Concurrent;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// The entities of a store, indexed by identifier and by type; the lists by type are built on
/// first request and dropped when an entity is added.
/// </summary>
public class ReadOnlyEntitySet : IReadOnlyEntitiesCollection
{
    private readonly List<EntityBase> entities = new();
    private readonly Dictionary<Guid, EntityBase> entitiesById = new();
    private readonly ConcurrentDictionary<Type, IReadOnlyList<EntityBase>> entitiesByType = new();
    private readonly object syncRoot = new();

    public ReadOnlyEntitySet(ExecutionApplicationConfiguration configuration)
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));
    }

    public int Count => entities.Count;

    public EntityBase this[int index] => entities[index];

    public EntityBase? TryGet(Guid id)
    {
        lock (syncRoot)
        {
            return entitiesById.GetValueOrDefault(id);
        }
    }

    public void Add(EntityBase entity)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));

        lock (syncRoot)
        {
            // Dictionary.Add throws on a duplicate id before the list is touched, so the list and
            // the id index stay in step.
            entitiesById.Add(entity.Id, entity);
            entities.Add(entity);
            entitiesByType.Clear();
        }
    }

    public IReadOnlyList<EntityBase> GetAll(Type type)
    {
        return entitiesByType.GetOrAdd(type, t =>
        {
            lock (syncRoot)
            {
                // IsInstanceOfType also matches subclasses, so asking for a base type returns
                // every entity deriving from it, in insertion order.
                return entities.Where(t.IsInstanceOfType).ToArray();
            }
        });
    }

    public IEnumerable<T> OfType<T>() where T : IEntityBase
    {
        return GetAll(typeof(T)).Cast<T>();
    }

    public IEnumerator<EntityBase> GetEnumerator()
    {
        lock (syncRoot)
        {
            // Enumerates a copy taken under the lock, so a concurrent Add cannot invalidate the
            // enumerator.
            return entities.ToList().GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
