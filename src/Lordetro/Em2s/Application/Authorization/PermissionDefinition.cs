using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A named permission. Holding it also grants its child permissions, at any depth. Two
/// permissions of the same kind and name are equal.
/// </summary>
public abstract class PermissionDefinition
{
    protected PermissionDefinition(string name, LocalizableString displayName, IReadOnlyCollection<PermissionDefinition> childPermissions)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
        ValidationHelper.IsNotNull(displayName, nameof(displayName));

        Name = name;
        DisplayName = displayName;
        ChildPermissions = childPermissions;
    }

    /// <summary>
    /// What a lookup of an unknown permission name gives.
    /// </summary>
    public static PermissionDefinition NonePermission { get; } = new UnknownPermission();

    public string Name { get; }

    public LocalizableString DisplayName { get; }

    public IReadOnlyCollection<PermissionDefinition> ChildPermissions { get; }

    public override bool Equals(object? obj)
    {
        return obj is PermissionDefinition other && other.GetType() == GetType() && other.Name == Name;
    }

    public override int GetHashCode()
    {
        return Name.GetHashCode();
    }

    private sealed class UnknownPermission() : PermissionDefinition("None", LocalizableString.FromString("None"), []);
}
