using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A set of permissions a user is given on hierarchy nodes. Its id is its name: the name of the
/// enum member of a built-in profile, the id of a custom profile.
/// </summary>
public class ProfileDefinition
{
    public ProfileDefinition(string name, LocalizableString displayName, params ProfilePermission[] permissions)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
        ValidationHelper.IsNotNull(displayName, nameof(displayName));

        Name = name;
        DisplayName = displayName;
        Permissions = permissions;
    }

    /// <summary>
    /// What a lookup of an unknown profile gives.
    /// </summary>
    public static ProfileDefinition NoneProfile { get; } = new("None", LocalizableString.FromString("None"));

    public string Id => Name;

    public string Name { get; }

    public LocalizableString DisplayName { get; }

    public ProfilePermission[] Permissions { get; }

    /// <summary>
    /// The module is the one registering the profile; profiles of all modules share one name space.
    /// </summary>
    public static ProfileDefinition Create(string module, Enum profile, LocalizableString displayName, params ProfilePermission[] permissions)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(module, nameof(module));
        ValidationHelper.IsNotNull(profile, nameof(profile));

        return new ProfileDefinition(profile.ToString(), displayName, permissions);
    }
}
