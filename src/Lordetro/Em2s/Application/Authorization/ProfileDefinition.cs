namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A set of permissions a user is given on hierarchy nodes.
/// </summary>
public class ProfileDefinition
{
    public ProfileDefinition(params ProfilePermission[] permissions)
    {
        Permissions = permissions;
    }

    public ProfilePermission[] Permissions { get; }
}
