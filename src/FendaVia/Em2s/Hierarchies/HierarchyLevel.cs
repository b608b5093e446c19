namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// Which nodes below a node a selection takes.
/// </summary>
public enum HierarchyLevel
{
    /// <summary>
    /// The entity nodes at any depth below the node.
    /// </summary>
    Entity,
}
