namespace FendaVia.Em2s.Entities;

/// <summary>
/// Reads the entities of the current configuration version where they are kept, without holding
/// them all in memory.
/// </summary>
public interface IEntityService
{
    IEnumerable<T> FindSync<T>() where T : IEntityBase;

    IEnumerable<T> FindSync<T>(EntitiesHierarchyQuery query);

    IReadOnlyList<T> FindSync<T>(IEntityQuery<T> query);

    Task<IReadOnlyList<T>> FindAsync<T>(Type type);

    /// <summary>
    /// Null when the version holds no entity with the identifier.
    /// </summary>
    T FindById<T>(Guid id);
}
