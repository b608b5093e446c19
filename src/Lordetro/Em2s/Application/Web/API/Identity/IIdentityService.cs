using System.Security.Claims;

namespace Lordetro.Em2s.Application.Web.API.Identity;

/// <summary>
/// The user of the current request.
/// </summary>
public interface IIdentityService
{
    ClaimsPrincipal CurrentUser { get; }

    /// <summary>
    /// The current user's name; null when nobody is signed in.
    /// </summary>
    string? CurrentUserId { get; }
}
