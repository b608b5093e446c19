namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A hierarchy node permissions are checked on.
/// </summary>
public class SecurableHierarchyNode(Guid nodeId)
{
    public Guid NodeId { get; } = nodeId;
}
