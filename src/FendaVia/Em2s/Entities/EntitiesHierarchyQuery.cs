namespace FendaVia.Em2s.Entities;

/// <summary>
/// The entities of the given types placed under an entity, or the entities without a parent when
/// no parent is given.
/// </summary>
public class EntitiesHierarchyQuery
{
    private readonly List<Type> entityTypes = [];

    public Guid? ParentEntityId { get; set; }

    public IReadOnlyList<Type> EntityTypes => entityTypes;

    public void AddEntityType(params Type[] types)
    {
        ValidationHelper.AllItemsAreNotNull(types, nameof(types));

        entityTypes.AddRange(types);
    }
}
