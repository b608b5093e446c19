namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// What of a hierarchy is shown, for example to the current user.
/// </summary>
public interface IHierarchyView
{
    /// <summary>
    /// The visible part of the tree under the root; null when nothing is visible.
    /// </summary>
    HierarchyNodeView? Filter(HierarchyNodeView root);
}
