using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
/// The catalogue's profiles and roles, with the custom profiles of the repository: a custom
/// profile's name is its id, and it holds those of its permissions the catalogue knows.
/// </summary>
internal class AuthorizationProvider(IAuthorizationProviderInternal catalogue, IRootServiceProvider rootServiceProvider) : IAuthorizationProvider
{
    public async Task<ProfileDefinition[]> GetProfilesAsync(params string[] filter)
    {
        var profiles = await catalogue.GetProfilesAsync(filter);
        var customIds = filter.Except(profiles.Select(profile => profile.Name)).ToArray();

        // Every name was a built-in profile's.
        if (filter.Length > 0 && customIds.Length == 0)
        {
            return profiles;
        }

        var customProfiles = await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, IReadOnlyCollection<UserDefinedProfile>>(
            repository => repository.GetProfilesAsync(new UserDefinedProfileQuery { Ids = customIds }));
        var custom = new List<ProfileDefinition>();

        foreach (var profile in customProfiles)
        {
            var permissions = await Task.WhenAll(profile.Permissions.Select(catalogue.GetPermissionAsync));
            custom.Add(new ProfileDefinition(profile.Id, LocalizableString.FromString(profile.DisplayName), permissions.OfType<ProfilePermission>().ToArray()));
        }

        return [.. profiles, .. custom];
    }

    public Task<RoleDefinition[]> GetRolesAsync(params string[] filter)
    {
        return catalogue.GetRolesAsync(filter);
    }

    public Task<RoleDefinition> GetRoleAsync(string role)
    {
        return catalogue.GetRoleAsync(role);
    }
}
