using FendaVia.Em2s;
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Hierarchy;

public static class EntityHierarchyNodeExtensions
{
    /// <summary>
    /// Appends under the node the nodes of its child entities, and theirs below them, taken from
    /// the entities grouped by parent identifier.
    /// </summary>
    public static EntityHierarchyNode AddChildrenFromParentField(this EntityHierarchyNode node, Dictionary<Guid, EntityBase[]> entitiesByParentId)
    {
        ValidationHelper.IsNotNull(node, nameof(node));
        ValidationHelper.IsNotNull(entitiesByParentId, nameof(entitiesByParentId));

        if (entitiesByParentId.TryGetValue(node.Entity.Id, out var children))
        {
            foreach (var child in children)
            {
                node.AppendChild(new EntityHierarchyNode(child).AddChildrenFromParentField(entitiesByParentId));
            }
        }

        return node;
    }
}
