namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// The profiles a user is given on a hierarchy node, by name (built-in profiles) or id (custom
/// profiles), as they are stored and shown.
/// </summary>
public class HierarchyNodeProfileAssociation
{
    public HierarchyNodeProfileAssociation(Guid nodeId, string[] profiles)
    {
        NodeId = nodeId;
        Profiles = profiles;
    }

    public HierarchyNodeProfileAssociation(HierarchyNodeProfileAssociation other)
        : this(other.NodeId, other.Profiles)
    {
        NodeDisplayName = other.NodeDisplayName;
        ManageableProfiles = other.ManageableProfiles;
    }

    public Guid NodeId { get; }

    public string[] Profiles { get; }

    public string? NodeDisplayName { get; init; }

    /// <summary>
    /// The profiles the current user may give on the node.
    /// </summary>
    public string[] ManageableProfiles { get; init; } = [];
}
