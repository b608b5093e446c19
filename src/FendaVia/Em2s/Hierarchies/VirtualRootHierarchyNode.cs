namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// A root standing for no entity, gathering several nodes; its identifier is always
/// <see cref="DefaultTemporaryRootNodeId"/>.
/// </summary>
public class VirtualRootHierarchyNode : HierarchyNode
{
    public static readonly Guid DefaultTemporaryRootNodeId = new("9b1e3c6a-52f4-4d0e-9a57-1f0c2d8e4b71");

    public VirtualRootHierarchyNode(LocalizableString name, IEnumerable<HierarchyNode> children)
        : base(name, DefaultTemporaryRootNodeId)
    {
        ValidationHelper.IsNotNull(children, nameof(children));

        foreach (var child in children)
        {
            AppendChild(child);
        }
    }
}
