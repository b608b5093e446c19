using System.Security.Claims;

namespace Lordetro.Em2s.Application.Web.API.Identity;

/// <summary>
/// The user of the current request.
/// </summary>
public interface IIdentityService
{
    ClaimsPrincipal CurrentUser { get; }
}
