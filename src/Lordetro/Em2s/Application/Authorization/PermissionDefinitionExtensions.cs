namespace Lordetro.Em2s.Application.Authorization;

public static class PermissionDefinitionExtensions
{
    /// <summary>
    /// Whether the permission is among the held ones or among their children, at any depth.
    /// </summary>
    public static bool ContainsPermissionRecursively(this IEnumerable<PermissionDefinition> held, PermissionDefinition wanted)
    {
        return held.Any(permission => permission.Equals(wanted) || permission.ChildPermissions.ContainsPermissionRecursively(wanted));
    }
}
