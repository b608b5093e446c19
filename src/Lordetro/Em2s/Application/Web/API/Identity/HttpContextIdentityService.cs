using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Lordetro.Em2s.Application.Web.API.Identity;

/// <summary>
/// Reads the user of the current HTTP request; outside a request, a principal with no identity.
/// </summary>
internal sealed class HttpContextIdentityService(IHttpContextAccessor httpContextAccessor) : IIdentityService
{
    public ClaimsPrincipal CurrentUser => httpContextAccessor.HttpContext?.User ?? new ClaimsPrincipal();

    public string? CurrentUserId => CurrentUser.Identity?.Name;
}
