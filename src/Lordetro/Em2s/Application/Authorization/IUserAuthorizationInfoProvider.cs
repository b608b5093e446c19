using System.Security.Claims;

namespace Lordetro.Em2s.Application.Authorization;

public interface IUserAuthorizationInfoProvider
{
    Task<UserAuthorizationInfo> GetUserAuthorizationInfoAsync(ClaimsPrincipal? user);

    /// <summary>
    /// The permissions the user's profiles give on the node, those given on its ancestors included.
    /// </summary>
    ProfilePermission[] GetUserEntityProfiles(SecurableHierarchyNode node, UserAuthorizationInfo userAuthorizationInfo);
}
