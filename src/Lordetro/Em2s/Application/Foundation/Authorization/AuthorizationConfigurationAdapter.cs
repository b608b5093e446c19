/*
 * Answers authorization lookups from the in-memory configuration and wraps each synchronous result
 * in a completed task. Profile and role queries take optional name filters, and single lookups
 * fall back to the None definitions instead of null. Permission lookup searches the role,
 * registered profile and unregistered profile maps in that order.
 */
using Lordetro.Em2s.Application.Authorization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Foundation.Authorization
{
    internal class AuthorizationConfigurationAdapter : IAuthorizationProviderInternal
    {
        private readonly IAuthorizationConfiguration configuration;

        public AuthorizationConfigurationAdapter(IAuthorizationConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public Task<ProfileDefinition[]> GetProfilesAsync(params string[] filter)
        {
            // With no filter, every registered profile is returned in the dictionary's enumeration
            // order.
            if (filter.Length == 0)
            {
                return Task.FromResult(configuration.Profiles.Values.ToArray());
            }

            var profiles = new List<ProfileDefinition>();

            // Results follow the filter's order and skip unknown names. Repeated names yield
            // repeated entries, so ["a", "x", "a"] with only "a" registered gives two copies of a.
            foreach (var key in filter)
            {
                if (configuration.Profiles.TryGetValue(key, out var profile))
                {
                    profiles.Add(profile);
                }
            }

            return Task.FromResult(profiles.ToArray());
        }

        public Task<RoleDefinition[]> GetRolesAsync(params string[] filter)
        {
            if (filter.Length == 0)
            {
                return Task.FromResult(configuration.Roles.Values.ToArray());
            }

            var roles = new List<RoleDefinition>();

            foreach (var key in filter)
            {
                if (configuration.Roles.TryGetValue(key, out var role))
                {
                    roles.Add(role);
                }
            }

            return Task.FromResult(roles.ToArray());
        }

        public Task<ProfileDefinition> GetProfileAsync(string profile)
        {
            // A missing key leaves the out value null, so the None profile is returned in its
            // place.
            configuration.Profiles.TryGetValue(profile, out var profileDefinition);

            return Task.FromResult(profileDefinition ?? ProfileDefinition.NoneProfile);
        }

        public Task<RoleDefinition> GetRoleAsync(string role)
        {
            configuration.Roles.TryGetValue(role, out var roleDefinition);

            return Task.FromResult(roleDefinition ?? RoleDefinition.NoneRole);
        }

        public Task<PermissionDefinition> GetPermissionAsync(string permission)
        {
            // Role permissions take precedence, so a name registered both as a role and as a
            // profile permission resolves to the role one. Registered profile permissions are
            // checked before unregistered ones, so a name registered later resolves to its
            // registered entry.
            if (configuration.RolePermissions.TryGetValue(permission, out var rolePermission))
            {
                return Task.FromResult((PermissionDefinition)rolePermission);
            }

            if (configuration.ProfilePermissions.TryGetValue(permission, out var profilePermission))
            {
                return Task.FromResult((PermissionDefinition)profilePermission);
            }

            if (configuration.UnregisteredProfilePermissions.TryGetValue(permission, out var unregisteredProfilePermission))
            {
                return Task.FromResult((PermissionDefinition)unregisteredProfilePermission);
            }

            // Unknown names yield NonePermission rather than null.
            return Task.FromResult(PermissionDefinition.NonePermission);
        }
    }
}
