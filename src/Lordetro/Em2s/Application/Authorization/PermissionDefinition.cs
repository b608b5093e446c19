using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// A named permission. Holding it also grants its child permissions, at any depth.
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

    public string Name { get; }

    public LocalizableString DisplayName { get; }

    public IReadOnlyCollection<PermissionDefinition> ChildPermissions { get; }
}
