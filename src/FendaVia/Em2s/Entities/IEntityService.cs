namespace FendaVia.Em2s.Entities;

/// <summary>
/// Reads the entities of the current configuration version where they are kept, without holding
/// them all in memory.
/// </summary>
public interface IEntityService
{
    IEnumerable<T> FindSync<T>(EntitiesHierarchyQuery query);

    T FindById<T>(Guid id);
}
