using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A permission on a hierarchy node, granted to users through the profiles they hold on the node
/// or one of its ancestors.
/// </summary>
public class ProfilePermission : PermissionDefinition
{
    public ProfilePermission(string name, LocalizableString displayName, params ProfilePermission[] childPermissions)
        : base(name, displayName, childPermissions)
    {
    }
}
