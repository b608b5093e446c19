namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// The profiles a user holds on one hierarchy node.
/// </summary>
public class HierarchyNodeProfileDefinitions
{
    public HierarchyNodeProfileDefinitions(Guid nodeId, ProfileDefinition[] profiles)
    {
        NodeId = nodeId;
        Profiles = profiles;
    }

    public Guid NodeId { get; }

    public ProfileDefinition[] Profiles { get; }
}
