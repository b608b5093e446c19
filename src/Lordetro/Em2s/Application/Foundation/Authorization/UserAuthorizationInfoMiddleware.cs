/*
 * Loads the request user's authorization info once per request and publishes it through
 * CurrentUserAuthorizationInfoCache. UserAuthorizationChecker can then read it without calling the
 * provider again.
 */
using Microsoft.AspNetCore.Http;
using Lordetro.Em2s.Application.Authorization;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

[ExcludeFromCodeCoverage]
public class UserAuthorizationInfoMiddleware
{
    private readonly RequestDelegate next;
    private readonly IUserAuthorizationInfoProvider userAuthorizationInfoProvider;
    private readonly CurrentUserAuthorizationInfoCache cache;

    public UserAuthorizationInfoMiddleware(RequestDelegate next,
                                           IUserAuthorizationInfoProvider userAuthorizationInfoProvider,
                                           CurrentUserAuthorizationInfoCache cache)
    {
        this.next = next;
        this.userAuthorizationInfoProvider = userAuthorizationInfoProvider;
        this.cache = cache;
    }

    public async Task Invoke(HttpContext context)
    {
        // Runs for every request, anonymous ones included; for a principal without a name the
        // provider returns an empty info rather than null.
        UserAuthorizationInfo userAuthInfo = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(context.User);

        cache.Current = userAuthInfo;

        await next.Invoke(context);

        // Reset once the rest of the pipeline has finished, so the value does not carry past this
        // request.
        cache.Current = null;
    }
}
