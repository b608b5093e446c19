using System.Collections.Generic;
using System.Threading.Tasks;

using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
///     Services to manage user in application.
/// </summary>
public interface IAuthorizationRepository
{
    /// <summary>
    /// Create a profile (user profile).
    /// </summary>
    Task CreateProfileAsync(UserDefinedProfile profile);

    /// <summary>
    /// Update a profile (user profile).
    /// </summary>
    Task UpdateProfileAsync(UserDefinedProfile profile);

    /// <summary>
    /// Remove a profile (user profile)
    /// </summary>
    Task<bool> DeleteProfileAsync(string profileId);

    /// <summary>
    /// Get a profile (user profile) by Id.
    /// </summary>
    Task<UserDefinedProfile?> GetProfileAsync(string profileId);

    /// <summary>
    /// Get profiles (user profiles).
    /// </summary>
    Task<IReadOnlyCollection<UserDefinedProfile>> GetProfilesAsync(UserDefinedProfileQuery query);

    /// <summary>
    /// Hierarchy node profile associations of every user, keyed by user.
    /// </summary>
    Task<IReadOnlyDictionary<string, HierarchyNodeProfileAssociation[]>> GetAllUserEntityProfilesAsync();

    /// <summary>
    /// Role names of every user, keyed by user.
    /// </summary>
    Task<IReadOnlyDictionary<string, string[]>> GetAllUserRolesAsync();

    Task<HierarchyNodeProfileAssociation[]> GetUserEntityProfilesAsync(string userId);

    Task<string[]> GetUserRolesAsync(string userId);

    /// <summary>
    /// Sets this user's node profiles; called with no associations, the params array is empty, not
    /// null.
    /// </summary>
    Task SetUserEntityProfilesAsync(string userId, params HierarchyNodeProfileAssociation[] entityProfiles);

    /// <summary>
    /// Sets this user's roles; called with no roles, the params array is empty, not null.
    /// </summary>
    Task SetUserRolesAsync(string userId, params string[] roles);
}
