/*
 * Installs a fresh profile cache builder in the container for each request, then runs the rest of
 * the pipeline. It clears the builder in a finally block, so the builder is removed even when a
 * later step throws.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

[ExcludeFromCodeCoverage]
internal class CurrentUserProfilesByNodeCacheMiddleware
{
    private readonly RequestDelegate next;

    public CurrentUserProfilesByNodeCacheMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public async Task Invoke(
        HttpContext context,
        CurrentUserProfilesByNodeCacheContainer cacheContainer,
        CurrentUserProfilesByNodeCacheFactory cacheFactory)
    {
        cacheContainer.CurrentBuilder = cacheFactory.Create();

        try
        {
            await next(context);
        }
        finally
        {
            cacheContainer.CurrentBuilder = null;
        }
    }
}
