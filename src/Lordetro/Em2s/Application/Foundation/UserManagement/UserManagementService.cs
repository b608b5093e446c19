/*
 * Manages this application's users by pairing an identity server, reached through HTTP clients,
 * with a local authorization repository that stores roles and hierarchy-node profiles by user
 * name. Writes go to the identity server first, then replace the user's roles and profiles in a
 * scoped repository, then publish an event on the internal bus. Reads merge the identity record
 * with the stored roles and profiles, adding "Administrator" for application administrators.
 * Listing and settings are filtered by what the current user may see or manage, through overloads
 * of CanBeManagedByCurrentUser that all narrow down to one rule chain.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.UserManagement;
using Lordetro.Em2s.Application.Web.API.Abstractions.UserManagement;
using Lordetro.Em2s.Application.Web.API.Identity;
using Lordetro.Em2s.Bus;
using Lordetro.Em2s.Identity;
using Lordetro.Em2s.Identity.Common;
using Lordetro.Em2s.Identity.HttpClients;
using System.Security.Claims;
using System.Security.Principal;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

partial class UserManagementService(IdentityServerResourceOptions identityServerResourceOptions,
    IIdentityService identityService,
    IUserClient userHttpClient,
    IUsersClient usersHttpClient,
    IAdministrationClient administrationClient,
    IUserAuthorizationInfoProvider userAuthorizationInfoProvider,
    IInternalEventBus eventBus,
    IRootServiceProvider rootServiceProvider) : IUserManagementService
{
    /// <summary>
    /// Lowercased once at construction; deletion, listing, administrator detection and the
    /// registration flag all scope their work to this application with this form.
    /// </summary>
    private readonly string applicationName = identityServerResourceOptions.ApplicationName.ToLowerInvariant();

    public async Task<User> AddAsync(User user, string password)
    {
        ValidationHelper.IsNotNull(user, nameof(user));

        // Acts as an upsert: a user already known to the identity server takes the else branch and
        // is updated, and the password argument is then ignored.
        var existingUser = await usersHttpClient.TryGetUserAsync(user.UserName);
        if (existingUser == null)
        {
            // Only the Default method needs a password; it is checked before anything is posted,
            // so a missing password creates nothing.
            if (user.AuthenticationMethod == AuthenticationMethod.Default)
            {
                ValidationHelper.IsNotNullOrWhiteSpace(password, nameof(password));
            }

            var identityUser = TranslateIdentityUserModel(user, null);
            await usersHttpClient.PostAsync(identityUser);

            // The password is set by a separate reset call after creation, so if that call fails
            // the account already exists without it.
            if (user.AuthenticationMethod == AuthenticationMethod.Default)
            {
                var passwordModel = new PasswordResetModel
                {
                    UserName = user.UserName,
                    NewPassword = password
                };
                await usersHttpClient.ResetPasswordAsync(passwordModel);
            }
        }
        else
        {
            var identityUser = TranslateIdentityUserModel(user, existingUser);
            await usersHttpClient.PutAsync(identityUser);
        }

        // Roles and profiles are replaced, not merged, using a repository resolved inside its own
        // service scope.
        await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository>(async userAuthorizationRepository =>
        {
            await userAuthorizationRepository.SetUserRolesAsync(user.UserName, user.Roles);
            await userAuthorizationRepository.SetUserEntityProfilesAsync(user.UserName, user.Profiles);
        });

        // Reached only if every earlier call succeeded, so a failure in the identity or repository
        // step publishes no event.
        await PublishCreateOperationEventAsync(user.UserName);

        return user;
    }

    /// <summary>
    /// No user name is passed; the single-user client is the same one GetCurrentUserAsync reads
    /// from, and the old password must be supplied.
    /// </summary>
    public Task ChangePasswordAsync(string oldPassword, string newPassword)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(oldPassword, nameof(oldPassword));
        ValidationHelper.IsNotNullOrWhiteSpace(newPassword, nameof(newPassword));

        var passwordChangeModel = new PasswordChangeModel
        {
            OldPassword = oldPassword,
            NewPassword = newPassword
        };
        return userHttpClient.ChangePasswordAsync(passwordChangeModel);
    }

    public async Task DeleteAsync(string userId)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(userId, nameof(userId));

        var appUserApplicationModel = new AppUserApplicationModel
        {
            Application = applicationName,
            UserName = userId
        };
        // Removes only this application's registration for the user; the identity account itself
        // is not deleted here.
        await usersHttpClient.DeleteApplicationAsync(appUserApplicationModel);

        await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository>(async userAuthorizationRepository =>
        {
            // Clearing with empty arrays leaves no roles or profiles behind for that user name.
            await userAuthorizationRepository.SetUserRolesAsync(userId, []);
            await userAuthorizationRepository.SetUserEntityProfilesAsync(userId, []);
        });

        await PublishDeleteOperationEventAsync(userId);
    }

    public async Task<User> GetCurrentUserAsync()
    {
        // Roles and profiles are looked up by the name the identity server returns for the current
        // user.
        return await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, User?>
            (async userAuthorizationRepository =>
        {
            // Resolved from the root provider rather than from the scope the repository came from.
            var hierarchyService = rootServiceProvider.GetRequiredService<IHierarchyService>();

            var identityUser = await userHttpClient.GetCurrentUserAsync();
            var roles = await userAuthorizationRepository.GetUserRolesAsync(identityUser.UserName);
            var profiles = await userAuthorizationRepository.GetUserEntityProfilesAsync(identityUser.UserName);

            // For example, stored roles ["Viewer"] on an application administrator become
            // ["Viewer", "Administrator"]; Distinct keeps a single "Administrator" if it was
            // already stored.
            roles = CopyWithPlatformRolesForApplicationAdministrators(identityUser, roles);

            return TranslateUserModel(identityUser, profiles.WithDisplayName(hierarchyService), roles)!;
        });
    }

    public async Task<UserManagementSettings> GetUserManagementSettings()
    {
        // Defaults stay empty for a non-administrator without the ManageUser permission, who still
        // receives the hierarchy name and authentication methods.
        var roles = Array.Empty<RoleDefinition>();
        string[] manageableRoles = [];
        var profiles = Array.Empty<ProfileDefinition>();

        var authorizationProvider = rootServiceProvider.GetRequiredService<IAuthorizationProvider>();
        var roleDefinitions = await authorizationProvider.GetRolesAsync();
        var profileDefinitions = await authorizationProvider.GetProfilesAsync();

        //  Get the manageable roles
        var currentUserAuthorizationInfo = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(identityService.CurrentUser);
        if (currentUserAuthorizationInfo.IsAdministrator)
        {
            roles = roleDefinitions;
            // An administrator may assign every defined role.
            manageableRoles = [.. roleDefinitions.Select(r => r.Id)];
            profiles = profileDefinitions;
        }
        else
        {
            var authorizationChecker = rootServiceProvider.GetRequiredService<IAuthorizationChecker>();
            var hasPermission = await authorizationChecker.HasProfilePermission(PlatformHierarchicalPermissions.ManageUser);
            if (hasPermission)
            {
                roles = roleDefinitions;
                profiles = profileDefinitions;
                // A user with ManageUser sees every role and profile, but only roles that survive
                // KeepAuthorizedRoles are marked as assignable by them.
                manageableRoles = [.. roleDefinitions.KeepAuthorizedRoles(currentUserAuthorizationInfo!).Select(r => r.Id)];
            }
        }

        // The overview's server counts decide which authentication methods are offered.
        var overview = await administrationClient.GetOverviewAsync();

        return new UserManagementSettings
        {
            Roles = roles,
            ManageableRolesIds = manageableRoles,
            Profiles = profiles,
            HierarchyName = DefaultHierarchyDefinitions.UserManagementHierarchy,
            ConfiguredAuthenticationMethods = [.. GetConfiguredAuthenticationMethods(overview)],
        };
    }

    public async Task<User?> GetUserAsync(string userId)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(userId, nameof(userId));

        return await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, User?>
            (async userAuthorizationRepository =>
        {
            var hierarchyService = rootServiceProvider.GetRequiredService<IHierarchyService>();

            // Same merge as GetCurrentUserAsync, but the repository lookups use the userId
            // argument rather than the returned name.
            var identityUser = await usersHttpClient.GetUserAsync(userId);
            var roles = await userAuthorizationRepository.GetUserRolesAsync(userId);
            var profiles = await userAuthorizationRepository.GetUserEntityProfilesAsync(userId);

            roles = CopyWithPlatformRolesForApplicationAdministrators(identityUser, roles);

            return TranslateUserModel(identityUser, profiles.WithDisplayName(hierarchyService), roles)!;
        });
    }

    public async Task<User?> GetUserFromLdapAsync(string userId)
    {
        // Returns the directory record with no roles or profiles; nothing is read from the
        // authorization repository.
        var identityUser = await usersHttpClient.GetUserFromLdapAsync(userId);
        return TranslateUserModel(identityUser, [], [])!;
    }

    public async Task<User[]> GetUsersAsync()
    {
        var hierarchyService = rootServiceProvider.GetRequiredService<IHierarchyService>();

        var allIdentityUsers = await usersHttpClient.GetAsync(applicationName);
        // An empty list returns before the admin role and the current user's authorization are
        // loaded.
        if (allIdentityUsers.Count == 0)
        {
            return [];
        }

        // Fetched once and reused to enrich every listed user who is an application administrator.
        var adminRole = await rootServiceProvider.GetRequiredService<IAuthorizationProvider>().GetRoleAsync("Administrator");
        var userPermissions = rootServiceProvider.GetRequiredService<ICurrentUserManageablePermissions>();

        var currentUserAuthorizationInfo = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(identityService.CurrentUser);
        if (currentUserAuthorizationInfo == null)
        {
            throw new InvalidOperationException("The current user authorization information could not be found by the IUserAuthorizationInfoProvider service.");
        }

        var items = new List<User>();
        foreach (var identityUser in allIdentityUsers)
        {
            // Mutates the identity model so application administrators carry platform roles before
            // their claims are turned into a principal.
            identityUser.AppendPlatformRolesOnApplicationAdministrators(this.applicationName);

            // Building a principal lets the same provider that evaluates the current user compute
            // this user's roles and profiles.
            var principal = ConvertToPrincipal(identityUser);

            var otherUserAuthorization = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(principal);

            otherUserAuthorization = otherUserAuthorization.EnrichWithAdministratorRoleIfApplicationAdmin(adminRole, identityUser, this.applicationName);

            // Awaited per user in sequence, so the listing makes one authorization round trip per
            // identity user.
            var canManage = await CanBeManagedByCurrentUser(identityUser.UserName, currentUserAuthorizationInfo, otherUserAuthorization, userPermissions);
            // Users the current user can neither manage nor view are dropped, and so are users
            // without any role or profile even when manageable.
            if (canManage.CanManage || canManage.CanView)
            {
                //  Don't keep the ones without any authorization
                if (!otherUserAuthorization.HasNoRolesOrProfiles())
                {
                    // Viewable but unmanageable users are kept with DenyDetailAccess set.
                    var item = TranslateUserModel(identityUser, otherUserAuthorization, canManage, hierarchyService);
                    if (item is not null)
                    {
                        items.Add(item);
                    }
                }
            } //  else cannot be viewed by the current user
        }
        return items.ToArray();
    }

    public Task ResetPasswordAsync(string userId, string newPassword)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(userId, nameof(userId));
        ValidationHelper.IsNotNullOrWhiteSpace(newPassword, nameof(newPassword));

        var passwordModel = new PasswordResetModel
        {
            UserName = userId,
            NewPassword = newPassword
        };
        // Unlike ChangePasswordAsync, this sets any named user's password without the old one.
        return usersHttpClient.ResetPasswordAsync(passwordModel);
    }

    public async Task UpdateAsync(User user)
    {
        ValidationHelper.IsNotNull(user, nameof(user));

        // Always merges into the existing identity record, then replaces roles and profiles and
        // publishes an update event as AddAsync does.
        var existingUser = await usersHttpClient.GetUserAsync(user.UserName);
        var identityUser = TranslateIdentityUserModel(user, existingUser);
        await usersHttpClient.PutAsync(identityUser);

        await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository>(async userAuthorizationRepository =>
        {
            await userAuthorizationRepository.SetUserRolesAsync(user.UserName, user.Roles);
            await userAuthorizationRepository.SetUserEntityProfilesAsync(user.UserName, user.Profiles);
        });

        await PublishUpdateOperationEventAsync(user.UserName);
    }

    public async Task<bool> CanBeManagedByCurrentUser(User user)
    {
        var currentUserAuthorizationInfo = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(identityService.CurrentUser);
        var currentUserManageablePermissions = rootServiceProvider.GetRequiredService<ICurrentUserManageablePermissions>();
        // Only CanManage is returned; the view flag and per-node results are discarded.
        var canManage = await CanBeManagedByCurrentUser(user, currentUserAuthorizationInfo, currentUserManageablePermissions);
        return canManage.CanManage;
    }

    private static IEnumerable<AuthenticationMethod> GetConfiguredAuthenticationMethods(OverviewInfo overview)
    {
        // Default is always offered first; with two federated providers and no LDAP server the
        // result is [Default, FederatedIdentityProvider].
        yield return AuthenticationMethod.Default;

        if (overview.NbFederatedIdentityProviders > 0)
        {
            yield return AuthenticationMethod.FederatedIdentityProvider;
        }
        if (overview.NbLdapServers > 0)
        {
            yield return AuthenticationMethod.AD;
        }
    }

    private async Task<CanManageResult> CanBeManagedByCurrentUser(string userName,
        UserAuthorizationInfo? currentUserAuthorizationInfo,
        RoleDefinition[] otherUserRoles,
        IReadOnlyList<HierarchyNodeProfileDefinitions> otherUserNodeProfiles,
        ICurrentUserManageablePermissions currentUserManageablePermissions)
    {
        //  Cannot manage your own roles: this is a global rule
        var currentIdentity = identityService.CurrentUser.Identity;
        // Without a current identity nothing can be managed; this case passes false where the self
        // case below passes true.
        if (currentIdentity == null)
        {
            return CanManageResult.CreateCannotManageRole(false);
        }

        // Runs before the administrator check, so even an administrator never manages their own
        // account here.
        if (currentIdentity.Name == userName)
        {
            return CanManageResult.CreateCannotManageRole(true);
        }

        if (currentUserAuthorizationInfo!.IsAdministrator)
        {
            // Administrators may manage and view anyone else; per-node results are still computed
            // so profile editing can be limited per node.
            var nodeResults = await currentUserManageablePermissions.GetManageablePermissionsPerNodes(otherUserNodeProfiles);
            return new CanManageResult(true, true, nodeResults);
        }

        if (!currentUserAuthorizationInfo!.IsAdministrator)
        {
            // A non-administrator is refused any user holding an admin role.
            var otherUserIsAdmin = otherUserRoles.Any(r => r.IsAdminRole);
            if (otherUserIsAdmin)
            {
                return CanManageResult.CreateCannotManageRole(true);
            }
        }

        var canManageRoles = await currentUserManageablePermissions.CanManage(otherUserRoles);

        var otherUserNodeManageableResults = new List<CanManageNodeProfileResult>();
        var canManageProfiles = true;
        // Every node must be manageable for the profiles check to pass; an empty profile list
        // leaves it true.
        foreach (var otherUserPermission in otherUserNodeProfiles)
        {
            var nodeResult = await currentUserManageablePermissions.CanManage(otherUserPermission);
            if (!nodeResult.CanManage)
            {
                canManageProfiles = false;
            }
            otherUserNodeManageableResults.Add(nodeResult);
        }

        var canManage = canManageRoles && canManageProfiles;
        // Viewing needs at least one viewable node, so a user with roles only is never viewable by
        // a non-administrator. Example: two nodes, one manageable and one only viewable, give
        // canManage false, canView true and one manageable node result.
        var canView = otherUserNodeManageableResults.Count > 0 && otherUserNodeManageableResults.Any(r => r.CanView);

        // Only nodes the current user can manage are handed on, so the caller edits just those
        // profiles.
        var manageableResults = otherUserNodeManageableResults.Where(r => r.CanManage);
        return new CanManageResult(canManage, canView, manageableResults);
    }

    private async Task<CanManageResult> CanBeManagedByCurrentUser(User otherUser,
        UserAuthorizationInfo? currentUserAuthorizationInfo,
        ICurrentUserManageablePermissions currentUserManageablePermissions)
    {
        // Turns the user's role names and per-node profile ids into definitions before running the
        // shared rule chain.
        var authorizationProvider = rootServiceProvider.GetRequiredService<IAuthorizationProvider>();

        //  Assume Boolean logic AND combination of all rules
        // An empty role list skips the provider call, which would answer every role.
        var otherUserRoles = otherUser.Roles.Length == 0 ? [] : await authorizationProvider.GetRolesAsync(otherUser.Roles);

        var otherUserProfilesPermissions = new List<HierarchyNodeProfileDefinitions>();
        // One provider call per node; the node id is kept alongside its resolved definitions.
        foreach (var profileNode in otherUser.Profiles)
        {
            var profilesDefinitions = await authorizationProvider.GetProfilesAsync(profileNode.Profiles);
            var permissionNode = new HierarchyNodeProfileDefinitions(profileNode!.NodeId, profilesDefinitions);
            otherUserProfilesPermissions.Add(permissionNode);
        }

        return await CanBeManagedByCurrentUser(otherUser.UserName,
            currentUserAuthorizationInfo,
            otherUserRoles,
            otherUserProfilesPermissions,
            currentUserManageablePermissions);
    }

    private async Task<CanManageResult> CanBeManagedByCurrentUser(string userName,
        UserAuthorizationInfo? currentUserAuthorizationInfo,
        UserAuthorizationInfo? otherUserAuthorizationInfo,
        ICurrentUserManageablePermissions currentUserManageablePermissions)
    {
        // Missing authorization info counts as no roles and no profiles, which makes the user
        // manageable only through roles and never viewable by a non-administrator.
        var otherUserRoles = otherUserAuthorizationInfo?.Roles ?? [];
        var otherUserProfiles = otherUserAuthorizationInfo?.Profiles ?? [];

        //  Assume Boolean logic AND combination of all rules
        return await CanBeManagedByCurrentUser(userName,
            currentUserAuthorizationInfo,
            otherUserRoles,
            otherUserProfiles,
            currentUserManageablePermissions);
    }

    private ClaimsPrincipal ConvertToPrincipal(UserWithFilteredClaimsModel identityUser)
    {
        // The generic identity's name becomes the principal's name; a null claim list yields no
        // claims.
        var baseIdentity = new GenericIdentity(identityUser.UserName);
        var claims = identityUser.UserClaims?.Select(p => new Claim(p.Type, p.Value)) ?? Array.Empty<Claim>();
        if (identityUser.IsExternalUser())
        {
            // External users gain one claim typed with the enum's name, valued with the federated
            // provider or, when that is empty, the same enum name.
            var externalUserIdentifier = FederationClaimsType.ExternalUser.ToString("G");
            var name = string.IsNullOrEmpty(identityUser.FederatedProvider) ? externalUserIdentifier : identityUser.FederatedProvider;
            claims = claims.Concat([new Claim(externalUserIdentifier, name)]);
        }
        var identity = new ClaimsIdentity(baseIdentity, claims);
        return new ClaimsPrincipal(identity);
    }

    private string[] CopyWithPlatformRolesForApplicationAdministrators(UserResponseModel identityUser, string[] roles)
    {
        // The input array is returned unchanged unless the user administers this application.
        if (identityUser.IsApplicationAdministrator(applicationName))
        {
            roles = roles.Append("Administrator").Distinct().ToArray();
        }
        return roles;
    }

    private User? TranslateUserModel(UserResponseModel? user, HierarchyNodeProfileAssociation[] profiles, string[] roles, bool denyDetailAccess = false)
    {
        // A null identity record yields null, which callers above hide with the null-forgiving
        // operator.
        if (user == null)
        {
            return null;
        }

        return new User
        {
            AuthenticationMethod = user.AuthenticationMethod,
            Email = user.Email,
            FirstName = user.FirstName,
            IsActive = user.IsActive,
            IsCurrent = user.UserName == identityService.CurrentUserId,
            IsLocal = user.IsLocal,
            Language = user.Language,
            LastName = user.LastName,
            Phone = user.Phone,
            Profiles = profiles,
            Roles = roles,
            UserName = user.UserName,
            DenyDetailAccess = denyDetailAccess,
            IsRegisteredInCurrentApplication = user.Applications?.Contains(applicationName) ?? false,
        };
    }

    private User? TranslateUserModel(UserResponseModel user,
        UserAuthorizationInfo? userAuthorizationInfo,
        CanManageResult canManageResult,
        IHierarchyService hierarchyService)
    {
        var profiles = userAuthorizationInfo?.Profiles ?? [];
        var roles = (userAuthorizationInfo?.Roles ?? []).Select(p => p.Name).ToArray();

        // Profiles become node associations with display names, then are trimmed to those the
        // current user can manage.
        var associations = profiles.ToHierarchyNodeProfileAssociation(hierarchyService);

        var manageableAssociations = associations.WithManageableProfiles(canManageResult);

        var isCurrentUser = user != null && user.UserName == identityService.CurrentUserId;

        // Example: another user who is only viewable gets true; the current user viewing themself
        // gets false even though the self rule makes CanManage false.
        var denyDetailAccess = !canManageResult.CanManage && !isCurrentUser;

        return TranslateUserModel(user, manageableAssociations, roles, denyDetailAccess);
    }

    private Task PublishUpdateOperationEventAsync(string userId, CancellationToken cancellationToken = default)
    {
        // Each event carries only the user name; subscribers must reload anything else.
        IUserUpdated evt = new UserUpdated(userId);
        return eventBus.PublishAsync(evt, cancellationToken);
    }

    private Task PublishDeleteOperationEventAsync(string userId, CancellationToken cancellationToken = default)
    {
        IUserDeleted evt = new UserDeleted(userId);
        return eventBus.PublishAsync(evt, cancellationToken);
    }

    private Task PublishCreateOperationEventAsync(string userId, CancellationToken cancellationToken = default)
    {
        IUserCreated evt = new UserCreated(userId);
        return eventBus.PublishAsync(evt, cancellationToken);
    }
}
