using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Identity.HttpClients;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

/// <summary>
/// Filters roles and profiles to what a user may manage, and grants administrator rights to
/// application administrators.
/// </summary>
internal static class UserManagementExtensions
{
    /// <summary>Keep only the profiles in the given <paramref name="allProfiles"/> list that appear in the given <paramref name="userAuthorizationInfo"/></summary>
    /// <param name="allProfiles">The list of all profiles</param>
    /// <param name="userAuthorizationInfo">The list of profiles for the given user</param>
    /// <returns>The list of profiles under <paramref name="allProfiles"/> that belong to <paramref name="userAuthorizationInfo"/></returns>
    internal static IEnumerable<ProfileDefinition> KeepAuthorizedProfiles(
        this IEnumerable<ProfileDefinition> allProfiles, 
        UserAuthorizationInfo userAuthorizationInfo)
    {
        // Profiles are matched by id only, so equal ids from different assignments count once.
        var userProfiles = userAuthorizationInfo.Profiles.SelectMany(p => p.Profiles).ToHashSet(ProfileDefinitionIdComparer.Instance);

        // Deferred query: the hash set is built now, but filtering runs when the result is
        // enumerated.
        return allProfiles.Where(p => userProfiles.Contains(p));
    }
    
    /// <summary>Keep only the roles in the given <paramref name="allRoles"/> list that appear in the given <paramref name="userAuthorizationInfo"/></summary>
    /// <param name="allRoles">The list of all roles</param>
    /// <param name="userAuthorizationInfo">The list of roles for the given user</param>
    /// <returns>The list of roles under <paramref name="allRoles"/> that belong to <paramref name="userAuthorizationInfo"/></returns>
    internal static IEnumerable<RoleDefinition> KeepAuthorizedRoles(
        this IEnumerable<RoleDefinition> allRoles, 
        UserAuthorizationInfo userAuthorizationInfo)
    {
        // Administrators keep every role, including admin roles.
        if (userAuthorizationInfo.IsAdministrator)
        {
            return allRoles;
        }

        var userRolesIds = userAuthorizationInfo.Roles.Select(r => r.Id).ToHashSet();

        // Non-administrators never receive an admin role, even one they hold themselves.
        return allRoles.Where(p => userRolesIds.Contains(p.Id) && !p.IsAdminRole);
    }
    
    /// <summary>
    /// Check if the user is application administrator in the platform. If so, and in case they don't already have the
    /// administator role in em2s, append it in their roles array.
    /// </summary>
    /// <param name="userAuthorizationInfo">Information about the local user authentication in em2s</param>
    /// <param name="adminRole">This application's "administrator" <see cref="RoleDefinition"/> object</param>
    /// <param name="identityUser">The information about the user in the Identity service</param>
    /// <param name="applicationName">The name of this application</param>
    /// <returns>The original <paramref name="userAuthorizationInfo"/> object, possibly enriched with the em2s admin role in case the given user is an administrator in Identity.  If the user already had
    /// admin role, or it wasn't an administrator to begin with, the same <paramref name="userAuthorizationInfo"/> object is returned unchanged.</returns>
    internal static UserAuthorizationInfo? EnrichWithAdministratorRoleIfApplicationAdmin(
        this UserAuthorizationInfo? userAuthorizationInfo,
        RoleDefinition adminRole,
        UserResponseModel identityUser,
        string applicationName)
    {
        // Null info and existing administrators pass through unchanged.
        if (userAuthorizationInfo is { IsAdministrator: false })
        {
            // The admin role is added only if the user holds no admin role yet and the identity
            // user is administrator of this application.
            if (!userAuthorizationInfo.Roles.Any(r => r.IsAdminRole) &&
                identityUser.IsApplicationAdministrator(applicationName))
            {
                // Builds a new object rather than changing the original; profiles carry over as
                // they are.
                return UserAuthorizationInfo.Create(
                    userAuthorizationInfo.User,
                    userAuthorizationInfo.Roles.Concat(new[] {adminRole}).ToArray(),
                    userAuthorizationInfo.Profiles);
            }
        }

        return userAuthorizationInfo;
    }

    /// <summary>
    /// Changes the identity user's roles list in place.
    /// </summary>
    internal static void AppendPlatformRolesOnApplicationAdministrators<TUserModel>(
        this TUserModel identityUser,
        string applicationName)
        where TUserModel : UserResponseModel
    {
        // If the user is administrator in our application, but not explicitly declared as Administrator
        // platform role, append that role so that the Permissions array includes 'Administrator' as a 
        // platform permission.
        // This is a requirement from the WebApps
        if (identityUser.IsApplicationAdministrator(applicationName) &&
            !identityUser.Roles.Contains("Administrator"))
        {
            // The role name check is case-sensitive, so a differently cased entry leads to a
            // second one.
            identityUser.Roles.Add("Administrator");
        }
    }
    
    /// <summary>
    /// Returns <see langword="true"/> if the identity user has an <see cref="AuthenticationMethod"/> of
    /// <see cref="AuthenticationMethod.ExternalProvider"/>
    /// </summary>
    internal static bool IsExternalUser(this UserWithFilteredClaimsModel user) =>
        user?.AuthenticationMethod == AuthenticationMethod.ExternalProvider;

    /// <summary>
    /// A null info counts as having no roles or profiles; otherwise both arrays must be empty.
    /// </summary>
    internal static bool HasNoRolesOrProfiles(this UserAuthorizationInfo userAuthorizationInfo) =>
        userAuthorizationInfo is null || userAuthorizationInfo.Roles.Length == 0 && userAuthorizationInfo.Profiles.Length == 0;
    
    internal static Dictionary<Guid, IReadOnlyList<ProfileDefinition>> ToProfilePermissionsByNodeDictionary(
        this IEnumerable<CanManageNodeProfileResult> canManageProfilesResults)
    {
        // Merges results per node and removes duplicate profiles by id, e.g. two results for one
        // node with profiles {A,B} and {B,C} give A, B, C.
        return canManageProfilesResults
            .GroupBy(r => r.NodeId)
            .ToDictionary(
                grp => grp.Key,
                grp => (IReadOnlyList<ProfileDefinition>)grp.SelectMany(g => g.ManageableProfiles)
                    .DistinctBy(p => p.Id)
                    .ToArray());
    }
}
