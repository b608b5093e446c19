using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Extensions;

public static class EntityStoreQueryExtensions
{
    /// <summary>
    /// The entities of the store of type <typeparamref name="T"/>. The store holds every entity of
    /// its version with its references resolved, so there is nothing more to include.
    /// </summary>
    public static IEnumerable<T> Get<T>(this IEntityStore entityStore, bool autoInclude) where T : IEntityBase
    {
        ValidationHelper.IsNotNull(entityStore, nameof(entityStore));

        return entityStore.Entities.OfType<T>();
    }
}
