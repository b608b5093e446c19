/*
 * Reuses the base view's user filtering but counts only the nodes where one of the user's profiles
 * grants the ManageUser hierarchical permission, so the tree shows just where the user may manage
 * users.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using Microsoft.Extensions.Options;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s.Runtime.Configuration;

internal class UserManagementFilteredHierarchyView : UserFilteredHierarchyView
{
    public UserManagementFilteredHierarchyView(IAuthorizationChecker authorizationChecker, IUserAuthorizationInfoProvider userAuthorizationInfoProvider, IIdentityService identityService, IOptions<Em2sRuntimeConfiguration> em2sRuntimeConfiguration)
        : base(authorizationChecker, userAuthorizationInfoProvider, identityService, em2sRuntimeConfiguration)
    {
    }

    protected override async Task<IReadOnlyCollection<Guid>> GetUserAssignedNodes()
    {
        var userAuthorizationInfo = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(identityService.CurrentUser);

        if (userAuthorizationInfo is null)
        {
            return Array.Empty<Guid>();
        }

        // A node is kept when any profile on it holds PlatformHierarchicalPermissions.ManageUser;
        // if no node qualifies, a non-admin gets a null tree.
        return userAuthorizationInfo.Profiles.Where(np => np.Profiles.Any(p => p.Permissions.Contains(PlatformHierarchicalPermissions.ManageUser))).Select(np => np.NodeId).ToHashSet();
    }
}
