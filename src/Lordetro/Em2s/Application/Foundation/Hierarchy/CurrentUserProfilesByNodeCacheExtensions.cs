/*
 * Registers the container as a singleton, with its per-flow state in a static AsyncLocal, and the
 * factory as transient, so each resolution gets a new factory.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

[ExcludeFromCodeCoverage]
public static class CurrentUserProfilesByNodeCacheExtensions
{
    public static void AddCurrentUserProfilePermissionCache(this IServiceCollection services)
    {
        services.AddSingleton<CurrentUserProfilesByNodeCacheContainer>();
        services.AddTransient<CurrentUserProfilesByNodeCacheFactory>();
    }
}
