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
}
