/*
 * Data shapes for custom profiles: the profile as listed, a permission it may hold, and the
 * requests to create or update one. A creation request carries no Id, while an update request
 * names the profile by Id. Strings and collections start empty, so none is null unless a caller
 * sets it so.
 */
namespace Lordetro.Em2s.Application.UserManagement;

public class CustomProfile
{
    public string Id { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Permission names.
    /// </summary>
    public IReadOnlyCollection<string> Permissions { get; set; } = [];

    /// <summary>
    /// False for a built-in profile.
    /// </summary>
    public bool UserDefined { get; set; }
}

public class CustomProfilePermission
{
    public string Id { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;
}

public class CustomProfileCreationRequest
{
    public string DisplayName { get; set; } = string.Empty;

    public IReadOnlyCollection<string> Permissions { get; set; } = [];
}

public class CustomProfileUpdateRequest
{
    public string Id { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public IReadOnlyCollection<string> Permissions { get; set; } = [];
}
