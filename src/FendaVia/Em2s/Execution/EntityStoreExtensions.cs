namespace FendaVia.Em2s.Execution;

public static class EntityStoreExtensions
{
    /// <summary>
    /// Searches the entities themselves rather than calling GetEntityById, so stores may
    /// implement GetEntityById with this method.
    /// </summary>
    public static EntityBase? GetEntity(this IEntityStore entityStore, Guid id)
    {
        return entityStore.Entities.FirstOrDefault(entity => entity.Id == id);
    }

    public static IEnumerable<T> GetEntities<T>(this IEntityStore entityStore)
    {
        ValidationHelper.IsNotNull(entityStore, nameof(entityStore));

        return entityStore.GetEntities(typeof(T)).Cast<T>();
    }

    public static IEnumerable<T> GetAll<T>(this IEntityStore entityStore)
    {
        return entityStore.GetEntities<T>();
    }
}
