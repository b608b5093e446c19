/*
 * Creates a new lazy cache builder bound to the hierarchy service and user authorization info
 * cache this factory was constructed with. The middleware calls Create once per request and stores
 * the result in the container.
 */
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Foundation.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class CurrentUserProfilesByNodeCacheFactory
{
    private readonly IHierarchyService hierarchyService;
    private readonly CurrentUserAuthorizationInfoCache userAuthorizationInfoCache;

    public CurrentUserProfilesByNodeCacheFactory(
        IHierarchyService hierarchyService,
        CurrentUserAuthorizationInfoCache userAuthorizationInfoCache)
    {
        this.hierarchyService = hierarchyService;
        this.userAuthorizationInfoCache = userAuthorizationInfoCache;
    }

    internal CurrentUserProfilesByNodeIdCacheLazyBuilder Create()
    {
        return new CurrentUserProfilesByNodeIdCacheLazyBuilder(hierarchyService, userAuthorizationInfoCache);
    }
}
