/*
 * Walks an object graph from a set of root objects and yields each object together with the
 * entities it embeds, depth first. FlattenEmbeddedEntities keeps a stack of objects still to visit
 * and a set of those already yielded. GetEmbeddedEntities finds the direct children of one owner
 * by reading its properties through reflection.
 */
using System.Collections;
using System.Text.Json.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Linq;

public static class PersistableObjectEnumerableExtensions
{
    /// <summary>
    /// Yields each object followed by the entities embedded in its stored properties (single, in
    /// embedded references or in collections), depth first, each entity once.
    /// </summary>
    public static IEnumerable<object> FlattenEmbeddedEntities(this IEnumerable<object> objects, ConfigurationPersistableObjectVisitorContext context)
    {
        ValidationHelper.IsNotNull(objects, nameof(objects));
        ValidationHelper.IsNotNull(context, nameof(context));

        // Seen objects are compared by identity, so two distinct but equal entities are both
        // yielded, and a cycle of references cannot loop forever.
        var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
        // The roots are pushed in reverse so that the first root is popped first. For roots A, B
        // the stack pops A, then A's children, then B.
        var pending = new Stack<object>(objects.Reverse());

        while (pending.Count > 0)
        {
            var current = pending.Pop();

            // An object reached a second time, as a root or as a child, is skipped, so it keeps
            // the position of its first visit.
            if (!seen.Add(current))
            {
                continue;
            }

            yield return current;

            // Children are pushed in reverse for the same reason, so they are visited in property
            // order.
            foreach (var embedded in GetEmbeddedEntities(current).Reverse())
            {
                pending.Push(embedded);
            }
        }
    }

    private static IEnumerable<EntityBase> GetEmbeddedEntities(object owner)
    {
        // Indexers are excluded because GetValue cannot read them without index arguments.
        // Properties marked JsonIgnore are not stored, so they are not followed.
        foreach (var property in ReflectionHelper.GetProperties(owner.GetType()).Where(p => p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(JsonIgnoreAttribute), true)))
        {
            switch (property.GetValue(owner))
            {
                case EntityBase entity:
                    yield return entity;
                    break;
                // A reference counts only when it is embedded and its instance is an EntityBase.
                // Other references yield nothing.
                case IEntityReference { IsEmbedded: true, Instance: EntityBase entity }:
                    yield return entity;
                    break;
                // A string is an IEnumerable of characters and can hold no entity, so it is
                // skipped. Items of a collection count only when they are themselves EntityBase.
                case IEnumerable items and not string:
                    foreach (var entity in items.OfType<EntityBase>())
                    {
                        yield return entity;
                    }
                    break;
            }
        }
    }
}
