using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// The node of an entity, named after it; its identifier is the entity's unless given.
/// </summary>
public class EntityHierarchyNode : HierarchyNode
{
    public EntityHierarchyNode(EntityBase entity)
        : this(entity, null, null)
    {
    }

    protected EntityHierarchyNode(EntityBase entity, LocalizableString? name, Guid? id)
        : base(name ?? LocalizableString.FromString(entity?.Name ?? string.Empty), id ?? entity?.Id ?? Guid.Empty)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));

        Entity = entity!;
    }

    public EntityBase Entity { get; }
}
