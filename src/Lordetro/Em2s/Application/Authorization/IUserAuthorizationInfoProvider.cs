using System.Security.Claims;

namespace Lordetro.Em2s.Application.Authorization;

public interface IUserAuthorizationInfoProvider
{
    Task<UserAuthorizationInfo> GetUserAuthorizationInfoAsync(ClaimsPrincipal? user);
}
