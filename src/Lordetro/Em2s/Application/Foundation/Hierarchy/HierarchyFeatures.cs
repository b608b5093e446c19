namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

/// <summary>
/// Feature switches for hierarchy services, each naming one optional behaviour.
/// </summary>
public enum HierarchyFeatures
{
    /// <summary>
    /// Add a cache mecanism in <see cref="ICurrentUserProfilesService.GetCurrentUserProfilesAsync(string?)"/>.
    /// </summary>
    CurrentUserProfilesByNodeCache
}
