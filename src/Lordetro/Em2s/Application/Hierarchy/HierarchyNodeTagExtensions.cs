using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Hierarchy;

public static class HierarchyNodeTagExtensions
{
    public static bool HasEntityTag(this EntityBase entity, string tag)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));

        return entity.Tags.Contains(tag);
    }

    /// <summary>
    /// The tags of the node's entity; none for a node of no entity.
    /// </summary>
    public static IEnumerable<string> GetIdentifierTags(this HierarchyNode node)
    {
        ValidationHelper.IsNotNull(node, nameof(node));

        return node is EntityHierarchyNode entityNode ? entityNode.Entity.Tags : [];
    }
}
