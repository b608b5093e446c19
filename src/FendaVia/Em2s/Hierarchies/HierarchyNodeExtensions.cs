namespace FendaVia.Em2s.Hierarchies;

public static class HierarchyNodeExtensions
{
    /// <summary>
    /// A virtual root named "Default" over the nodes.
    /// </summary>
    public static HierarchyNode CreateDefaultRootNode(this IEnumerable<HierarchyNode> nodes)
    {
        return new VirtualRootHierarchyNode(LocalizableString.FromString("Default"), nodes);
    }
}
