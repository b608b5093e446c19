namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// Views of a hierarchy from its root down to a node.
/// </summary>
public class HierarchyPath
{
    public HierarchyPath(IEnumerable<HierarchyNodeView> nodes)
    {
        ValidationHelper.AllItemsAreNotNull(nodes, nameof(nodes));

        Nodes = nodes.ToList();
    }

    public IReadOnlyList<HierarchyNodeView> Nodes { get; }
}
