/*
 * Builds a user's roles and node-scoped profiles. A named user is looked up in the authorization
 * repository first. If that yields nothing and the principal is external, the registered
 * auto-provisioning handlers assign roles and profiles instead; anyone else gets an empty info. On
 * both paths the role and profile names are resolved into definitions through
 * IAuthorizationProvider. GetUserEntityProfiles then turns a loaded info into the permission set
 * that applies on one workspace hierarchy node.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
/// Provides information about current user.
/// </summary>
internal class UserAuthorizationInfoProvider : IUserAuthorizationInfoProvider
{
    private readonly IAuthorizationProvider authorizationProvider;
    private readonly IRootServiceProvider rootServiceProvider;
    /// <summary>
    /// Copied once at construction and run in enumeration order, for external users only.
    /// </summary>
    private readonly IAutoProvisionedUserHandler[] autoProvisionedUserHandlers;
    private readonly IdentityServerResourceOptions identityServerResourceOptions;

    // Logger
    private readonly ILogger<UserAuthorizationInfoProvider> logger;

    public UserAuthorizationInfoProvider(IdentityServerResourceOptions identityServerResourceOptions,
                                         IAuthorizationProvider authorizationProvider,
                                         IRootServiceProvider rootServiceProvider,
                                         IEnumerable<IAutoProvisionedUserHandler> autoProvisionedUserHandlers,
                                         ILogger<UserAuthorizationInfoProvider> logger)
    {
        this.autoProvisionedUserHandlers = autoProvisionedUserHandlers.ToArray();
        this.identityServerResourceOptions = identityServerResourceOptions;
        this.authorizationProvider = authorizationProvider;
        this.rootServiceProvider = rootServiceProvider;
        this.logger = logger;
    }

    /// <summary>
    /// Gets the user authorization information.
    /// </summary>
    /// <param name="user">the user from which to get the inforlation.</param>
    /// <returns>
    /// Rules configured for the specified user.
    /// </returns>
    public async Task<UserAuthorizationInfo> GetUserAuthorizationInfoAsync(ClaimsPrincipal user)
    {
        // A null principal, or one with a blank name, skips both lookups and falls through to the
        // empty info at the end.
        if (user != null && !string.IsNullOrWhiteSpace(user.Identity?.Name))
        {
            // Check for internal user
            var userAuthInfo = await GetAuthorizationInfoForUser(user);
            // A non-empty stored result wins; the handlers run only when the repository has
            // nothing for this user.
            if (!userAuthInfo.IsEmpty())
            {
                return userAuthInfo;
            }

            // If not found, check for external user
            if (user.IsExternalUser())
            {
                return await GetAuthorizationInfoForExternalUser(user);
            }
        }

        // Also reached by a named non-external user with no stored entries; callers always get an
        // info object, never null.
        return UserAuthorizationInfo.Create(user, Array.Empty<RoleDefinition>(), Array.Empty<HierarchyNodeProfileDefinitions>());
    }

    public ProfilePermission[] GetUserEntityProfiles(SecurableHierarchyNode node, UserAuthorizationInfo userAuthorizationInfo)
    {
        ValidationHelper.IsNotNull(node, nameof(node));
        ValidationHelper.IsNotNull(userAuthorizationInfo, nameof(userAuthorizationInfo));

        IHierarchyService hierarchyService = rootServiceProvider.GetRequiredService<IHierarchyService>();

        // Only the workspace hierarchy is consulted.
        var hierarchyDefinition = hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        HierarchyNodeView? nodeView = hierarchyService.GetNode(hierarchyDefinition, node.NodeId);

        if (nodeView is null)
        {
            return Array.Empty<ProfilePermission>();
        }

        // The ancestor set contains the node itself, so a profile granted directly on the node
        // counts too.
        var ancestors = nodeView.GetAncestors();

        // Example: a profile granting X is held on parent P, and the query is for child C whose
        // ancestors are C, P and the root. P matches, so X is returned; Distinct keeps a single X
        // if C grants it as well.
        var ancestorsIds = ancestors.Nodes.Select(n => n.Id);

        return userAuthorizationInfo.Profiles.Where(p => ancestorsIds.Contains(p.NodeId))
                                             .SelectMany(p => p.Profiles)
                                             .SelectMany(p => p.Permissions)
                                             .Distinct()
                                             .ToArray();
    }

    private async Task<UserAuthorizationInfo> GetAuthorizationInfoForExternalUser(ClaimsPrincipal user)
    {
        // With no handlers registered, an external user gets an empty info.
        if (autoProvisionedUserHandlers.Length == 0)
        {
            return UserAuthorizationInfo.Create(user,
                                                Array.Empty<RoleDefinition>(),
                                                Array.Empty<HierarchyNodeProfileDefinitions>());
        }

        // One context is shared by all handlers, so each handler sees, and can add to, what
        // earlier handlers assigned.
        var autoProvisionedUserContext = new AutoProvisionedUserContext(user);

        // Handlers run one after another. One that throws, or that leaves a profile on the virtual
        // root, stops the remaining handlers and fails the whole lookup.
        autoProvisionedUserHandlers.ForEach(h => this.ExecuteHandle(h, autoProvisionedUserContext));

        var nodeProfiles = new List<HierarchyNodeProfileDefinitions>();
        foreach (var profile in autoProvisionedUserContext.AssignedProfiles)
        {
            // Makes one provider call per assignment, keyed by the profile enum's name. Two
            // assignments on the same node become two separate entries.
            var profileDefinition = await authorizationProvider.GetProfilesAsync(new[] { profile.Profile.ToString() }).ConfigureAwait(false);
            nodeProfiles.Add(new HierarchyNodeProfileDefinitions(profile.HierarchyNodeId, profileDefinition));
        }

        var roleDefinition = Array.Empty<RoleDefinition>();
        // GetRolesAsync is skipped when no handler assigned a role.
        if (autoProvisionedUserContext.AssignedRoles.Any())
        {
            var roleIds = autoProvisionedUserContext.AssignedRoles.Select(r => r.ToString()).ToArray();
            roleDefinition = await authorizationProvider.GetRolesAsync(roleIds).ConfigureAwait(false);
        }

        return UserAuthorizationInfo.Create(user, roleDefinition, nodeProfiles.ToArray());
    }

    private async Task<UserAuthorizationInfo> GetAuthorizationInfoForUser(ClaimsPrincipal user) =>
        await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, UserAuthorizationInfo>(async authorizationRepository =>
        {
            var nodeProfilesAssociations = await authorizationRepository.GetUserEntityProfilesAsync(user.Identity!.Name!).ConfigureAwait(false);

            // profiles[i] matches the i-th stored node association, and each association's profile
            // names are resolved in one provider call.
            var profiles = new HierarchyNodeProfileDefinitions[nodeProfilesAssociations.Length];
            for (var i = 0; i < profiles.Length; ++i)
            {
                var curAssociation = nodeProfilesAssociations[i];
                var curProfiles = await authorizationProvider.GetProfilesAsync(curAssociation.Profiles).ConfigureAwait(false);

                profiles[i] = new HierarchyNodeProfileDefinitions(curAssociation.NodeId, curProfiles);
            }

            var roleNames = await authorizationRepository.GetUserRolesAsync(user.Identity!.Name!).ConfigureAwait(false);
            // An application-administrator claim adds the Administrator role name. Distinct keeps
            // it single when it is also stored, so stored [Administrator, Viewer] stays two names.
            if (user.IsApplicationAdministrator(this.identityServerResourceOptions.ApplicationName!))
            {
                roleNames = roleNames.Concat(new[] { nameof(DefaultRoleDefinitions.Administrator) }).Distinct().ToArray();
            }

            RoleDefinition[] roleDefinitions;
            // No names means no provider call and an empty role array.
            if (roleNames.Length == 0)
            {
                roleDefinitions = Array.Empty<RoleDefinition>();
            }
            else
            {
                roleDefinitions = await authorizationProvider.GetRolesAsync(roleNames).ConfigureAwait(false);
            }

            return UserAuthorizationInfo.Create(user, roleDefinitions, profiles);
        });

    private void ExecuteHandle(IAutoProvisionedUserHandler handler,
                               AutoProvisionedUserContext userContext)
    {
        try
        {
            handler.Handle(userContext);

            // Checks every assignment in the shared context after this handler ran, including
            // those made by earlier handlers.
            foreach (var assignedProfile in userContext.AssignedProfiles)
            {
                if (assignedProfile.HierarchyNodeId == VirtualRootHierarchyNode.DefaultTemporaryRootNodeId)
                {
                    throw new InvalidOperationException($"Profiles can't be provisioned on the virtual root hierarchy node. [AutoProvisionedUserHandle: {handler.GetType().Name}]");
                }
            }
        }
        catch (Exception ex)
        {
            // Logged with the handler's type name, then rethrown unchanged so the lookup still
            // fails.
            logger.LogError(ex, $"The handler {handler.GetType().Name} threw an exception.");
            throw;
        }
    }
}
