namespace Lordetro.Em2s.Application.UserManagement;

/// <summary>
/// The profiles users define, beside the built-in ones. Display names are unique, ignoring case.
/// </summary>
public interface IProfileManagementService
{
    /// <summary>
    /// The permissions a profile may hold.
    /// </summary>
    Task<IReadOnlyCollection<CustomProfilePermission>> GetPermissionsAsync();

    /// <summary>
    /// The built-in profiles, then the custom ones.
    /// </summary>
    Task<IReadOnlyCollection<CustomProfile>> GetAllAsync();

    Task<CustomProfile> CreateAsync(CustomProfileCreationRequest customProfile);

    Task<CustomProfile?> UpdateAsync(CustomProfileUpdateRequest profile);

    Task<bool> DeleteAsync(string profileId);
}
