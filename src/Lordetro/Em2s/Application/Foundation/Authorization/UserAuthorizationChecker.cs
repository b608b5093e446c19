/*
 * Answers authorization questions about the principal of the current HTTP request. Each check
 * first returns false when there is no request user. It then loads the user's
 * UserAuthorizationInfo, taking it from the per-request cache that UserAuthorizationInfoMiddleware
 * fills, or from the provider with a warning when the cache is empty. Administrators pass every
 * role, permission and profile check. Node-scoped checks use the profiles-by-node cache when it
 * holds a value; otherwise the provider gathers the profile permissions granted on the node's
 * ancestors.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Hierarchy;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

internal class UserAuthorizationChecker : IAuthorizationChecker
{
    private readonly ILogger<UserAuthorizationChecker> logger;
    private readonly IHttpContextAccessor contextAccessor;
    private readonly IUserAuthorizationInfoProvider userAuthorizationInfoProvider;
    private readonly IAuthorizationProvider authorizationProvider;
    /// <summary>
    /// Set by UserAuthorizationInfoMiddleware while a request runs and read through
    /// GetCurrentUserAuthorizationInfoAsync.
    /// </summary>
    private readonly CurrentUserAuthorizationInfoCache currentUserAuthorizationInfoCache;
    /// <summary>
    /// When its Current is set, it answers node-scoped profile checks directly and the provider's
    /// hierarchy walk is skipped.
    /// </summary>
    private readonly CurrentUserProfilesByNodeCacheContainer currentUserProfilesPerNodeCache;

    public UserAuthorizationChecker(ILogger<UserAuthorizationChecker> logger,
                                    IHttpContextAccessor contextAccessor,
                                    IUserAuthorizationInfoProvider userAuthorizationInfoProvider,
                                    IAuthorizationProvider authorizationProvider,
                                    CurrentUserAuthorizationInfoCache currentUserAuthorizationInfoCache,
                                    CurrentUserProfilesByNodeCacheContainer currentUserProfilesPerNodeCache)
    {
        this.logger = logger;
        this.contextAccessor = contextAccessor;
        this.userAuthorizationInfoProvider = userAuthorizationInfoProvider;
        this.authorizationProvider = authorizationProvider;
        this.currentUserAuthorizationInfoCache = currentUserAuthorizationInfoCache;
        this.currentUserProfilesPerNodeCache = currentUserProfilesPerNodeCache;
    }

    /// <summary>
    /// Null when there is no HttpContext or no user. HasRole(Enum) reaches this test only after it
    /// has looked up the role.
    /// </summary>
    private ClaimsPrincipal? CurrentUser => contextAccessor?.HttpContext?.User;

    public async Task<bool> IsGrantedAsync(ApplicationPermission permission)
    {
        if (CurrentUser == null)
            return false;

        UserAuthorizationInfo userAuthInfo = await GetCurrentUserAuthorizationInfoAsync();

        if (userAuthInfo.IsAdministrator)
            return true;

        // Application permissions come only from roles; profiles granted on hierarchy nodes are
        // not consulted here.
        var permissions = userAuthInfo.Roles.SelectMany(r => r.Permissions);

        return permissions.ContainsPermissionRecursively(permission);
    }

    public async Task<bool> IsGrantedAsync(ProfilePermission permission, SecurableHierarchyNode node)
    {
        if (CurrentUser == null)
            return false;

        UserAuthorizationInfo userAuthInfo = await GetCurrentUserAuthorizationInfoAsync();

        if (userAuthInfo.IsAdministrator)
            return true;

        // The cached answer takes precedence. The provider path below finds the node in the
        // workspace hierarchy and collects the permissions of profiles granted on it or on any
        // ancestor.
        if (currentUserProfilesPerNodeCache.Current != null)
        {
            return currentUserProfilesPerNodeCache.Current.HasProfilePermission(permission, node.NodeId);
        }

        var permissions = userAuthorizationInfoProvider.GetUserEntityProfiles(node, userAuthInfo);

        return permissions.ContainsPermissionRecursively(permission);
    }

    public async Task<bool> IsCurrentUserAdmin()
    {
        if (CurrentUser == null)
            return false;

        return (await GetCurrentUserAuthorizationInfoAsync()).IsAdministrator;
    }

    public async Task<bool> HasProfilePermission(ProfilePermission profilePermission)
    {
        if (CurrentUser == null)
            return false;

        var userAuthInfo = await GetCurrentUserAuthorizationInfoAsync();

        if (userAuthInfo.IsAdministrator)
            return true;

        // Flattens the profiles of every node, so this asks whether the user holds the permission
        // on any node at all.
        var permissions = userAuthInfo.Profiles.SelectMany(hierarchyNodeProfileDefinitions => hierarchyNodeProfileDefinitions.Profiles
                                                                                                                            .SelectMany(profileDefinition => profileDefinition.Permissions));

        return permissions.ContainsPermissionRecursively(profilePermission);
    }

    public async Task<bool> HasProfileDefinition(ProfileDefinition profileDefinition)
    {
        if (CurrentUser == null)
            return false;

        var userAuthInfo = await GetCurrentUserAuthorizationInfoAsync();

        if (userAuthInfo.IsAdministrator)
            return true;

        // Matches by Id only, across every node the user holds profiles on.
        return userAuthInfo.Profiles.SelectMany(hierarchyNodeProfileDefinitions => hierarchyNodeProfileDefinitions.Profiles)
                                        .Any(pd => pd.Id.Equals(profileDefinition.Id));
    }

    public async Task<bool> HasRole(RoleDefinition role)
    {
        if (CurrentUser == null)
            return false;

        UserAuthorizationInfo userAuthInfo = await GetCurrentUserAuthorizationInfoAsync();

        if (userAuthInfo.IsAdministrator)
            return true;

        return userAuthInfo.Roles.Any(r => r.Id.Equals(role.Id));
    }

    public async Task<bool> HasRole(Enum role)
    {
        // The enum member's name is the role key, so a member named Operator looks up role
        // "Operator". The lookup runs even without a current user, and HasRole then returns false.
        var roleDefinition = await this.authorizationProvider.GetRoleAsync(role.ToString());

        return await HasRole(roleDefinition);
    }

    private async Task<UserAuthorizationInfo> GetCurrentUserAuthorizationInfoAsync()
    {
        UserAuthorizationInfo? userAuthInfo = currentUserAuthorizationInfoCache.Current;

        if (userAuthInfo != null)
        {
            return userAuthInfo;
        }

        // A miss means the cache holds no value for this call. The info is then rebuilt by the
        // provider each time and is not stored back.
        logger.LogWarning("Current user authorization info cache miss. [CurrentUser: {CurrentUser}]", CurrentUser?.Identity?.Name);

        return await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(CurrentUser);
    }
}
