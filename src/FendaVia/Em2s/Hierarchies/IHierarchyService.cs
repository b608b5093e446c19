namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// The hierarchies of the current configuration version. Without a view, a hierarchy is read
/// whole.
/// </summary>
public interface IHierarchyService
{
    HierarchyDefinition GetDefinition(string name);

    /// <summary>
    /// Null when the node is not in the hierarchy or not in the view.
    /// </summary>
    HierarchyNodeView? GetNode(HierarchyDefinition definition, Guid id, IHierarchyView? view = null);

    HierarchyNodeView GetRootNode(HierarchyDefinition definition, IHierarchyView? view = null);

    void Register(string name, IHierarchyBuilder builder);

    /// <summary>
    /// The nodes from the root down to the entity's node; empty when the entity is not in the
    /// hierarchy or not in the view.
    /// </summary>
    HierarchyPath GetEntityPath(HierarchyDefinition definition, Guid entityId, IHierarchyView? view = null);
}
