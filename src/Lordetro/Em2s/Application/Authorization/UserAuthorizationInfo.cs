namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// What a user is given: profiles on hierarchy nodes.
/// </summary>
public class UserAuthorizationInfo
{
    public UserAuthorizationInfo(HierarchyNodeProfileDefinitions[] profiles)
    {
        Profiles = profiles;
    }

    public HierarchyNodeProfileDefinitions[] Profiles { get; }
}
