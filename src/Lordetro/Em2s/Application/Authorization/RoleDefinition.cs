using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A set of application permissions given to users. Its id is its name, the name of its enum
/// member; the role named <see cref="DefaultRoleDefinitions.Administrator"/> is the administrators'
/// role.
/// </summary>
public class RoleDefinition
{
    private RoleDefinition(string name, LocalizableString displayName, ApplicationPermission[] permissions)
    {
        Name = name;
        DisplayName = displayName;
        Permissions = permissions;
    }

    /// <summary>
    /// What a lookup of an unknown role gives.
    /// </summary>
    public static RoleDefinition NoneRole { get; } = new("None", LocalizableString.FromString("None"), []);

    public string Id => Name;

    public string Name { get; }

    public LocalizableString DisplayName { get; }

    public ApplicationPermission[] Permissions { get; }

    /// <summary>
    /// An administrator is granted every permission.
    /// </summary>
    public bool IsAdminRole => Name == nameof(DefaultRoleDefinitions.Administrator);

    /// <summary>
    /// The module is the one registering the role; roles of all modules share one name space.
    /// </summary>
    public static RoleDefinition Create(string module, Enum role, LocalizableString displayName, params ApplicationPermission[] permissions)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(module, nameof(module));
        ValidationHelper.IsNotNull(role, nameof(role));
        ValidationHelper.IsNotNull(displayName, nameof(displayName));

        return new RoleDefinition(role.ToString(), displayName, permissions);
    }
}
