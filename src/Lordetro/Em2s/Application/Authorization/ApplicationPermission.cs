using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A global permission, granted to users through their roles.
/// </summary>
public class ApplicationPermission : PermissionDefinition
{
    public ApplicationPermission(string name, LocalizableString displayName, params ApplicationPermission[] childPermissions)
        : base(name, displayName, childPermissions)
    {
    }
}
