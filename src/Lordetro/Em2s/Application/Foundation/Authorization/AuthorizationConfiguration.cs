/*
 * Keeps an in-memory catalogue of profiles, roles and permissions, keyed by the enum value's
 * ToString() or by permission name, and exposes read-only views of each map. Adding a profile or
 * role stores its definition and registers its permissions. A grant rebuilds the definition with
 * the merged permission set and swaps it in with a compare-and-swap. Permissions nested under
 * profile permissions are flattened, and any whose name is not yet a registered profile permission
 * is kept in a separate map so it can still be looked up.
 */
using Lordetro.Em2s.Application.Authorization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Lordetro.Em2s.Application.Foundation.Authorization
{
    internal class AuthorizationConfiguration : IAuthorizationConfiguration, IAuthorizationConfigurationContext
    {
        private readonly ConcurrentDictionary<string, ProfileDefinition> profiles = new ConcurrentDictionary<string, ProfileDefinition>();
        private readonly ConcurrentDictionary<string, ProfilePermission> profilePermissions = new ConcurrentDictionary<string, ProfilePermission>();

        private readonly ConcurrentDictionary<string, RoleDefinition> roles = new ConcurrentDictionary<string, RoleDefinition>();
        private readonly ConcurrentDictionary<string, ApplicationPermission> rolePermissions = new ConcurrentDictionary<string, ApplicationPermission>();

        /// <summary>
        /// Holds descendants seen under a profile permission whose name was not in
        /// profilePermissions at that moment; an entry stays here even if the name is registered
        /// later.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProfilePermission> unregisteredProfilePermissions = new ConcurrentDictionary<string, ProfilePermission>();

        public IReadOnlyDictionary<string, ProfileDefinition> Profiles
            => profiles;

        public IReadOnlyDictionary<string, RoleDefinition> Roles
            => roles;

        public IReadOnlyDictionary<string, ProfilePermission> ProfilePermissions
            => profilePermissions;

        public IReadOnlyDictionary<string, ApplicationPermission> RolePermissions
            => rolePermissions;

        public IReadOnlyDictionary<string, ProfilePermission> UnregisteredProfilePermissions
            => unregisteredProfilePermissions;

        public void AddProfile(Enum profile, FendaVia.Em2s.LocalizableString displayName, params ProfilePermission[] permissions)
        {
            var profileDefinition = ProfileDefinition.Create("Core", profile, displayName, permissions);

            // Duplicates are detected by the enum's ToString(), so members with the same name from
            // different enum types collide. The check runs before AddProfilePermissions, so a
            // rejected profile registers none of its permissions.
            if (!profiles.TryAdd(profile.ToString(), profileDefinition))
            {
                throw new InvalidOperationException($"The profile '{displayName}' as already been added.");
            }

            AddProfilePermissions(permissions);
        }

        public void AddRole(Enum role, FendaVia.Em2s.LocalizableString displayName, params ApplicationPermission[] permissions)
        {
            var roleDefinition = RoleDefinition.Create("Core", role, displayName, permissions);

            if (!roles.TryAdd(role.ToString(), roleDefinition))
            {
                throw new InvalidOperationException($"The role '{displayName}' as already been added.");
            }

            AddRolePermissions(permissions);
        }

        public void GrantPermissionsForProfile(Enum profile, params ProfilePermission[] permissions)
        {
            // An empty grant returns silently without registering anything, and so does a grant
            // for a profile that was never added.
            if (permissions.Length == 0)
            {
                return;
            }

            var key = profile.ToString();

            if (!profiles.TryGetValue(key, out var profileDefinition))
            {
                return;
            }

            // Permissions are registered before the swap, so this runs again on a retry; that has
            // no effect because TryAdd keeps the first entry for each name.
            AddProfilePermissions(permissions);

            // Union keeps the existing order and appends only items not already present by the
            // type's equality: existing [A, B] granted [B, C] gives [A, B, C].
            var newPermissions = profileDefinition.Permissions.Union(permissions).ToArray();

            var newProfileDefinition = ProfileDefinition.Create("Core", profile, profileDefinition.DisplayName, newPermissions);

            // Replaces the profile only if it has not changed since it was read. If a concurrent
            // grant got there first, the grant is made again on the profile it stored.
            if (!profiles.TryUpdate(key, newProfileDefinition, profileDefinition))
            {
                GrantPermissionsForProfile(profile, permissions);
            }
        }

        public void GrantPermissionsForRole(Enum role, params ApplicationPermission[] permissions)
        {
            if (permissions.Length == 0)
            {
                return;
            }

            var key = role.ToString();

            if (!roles.TryGetValue(key, out var roleDefinition))
            {
                return;
            }

            // Unlike profile permissions, role permissions are stored by name only, and their
            // children are not flattened.
            AddRolePermissions(permissions);

            var newPermissions = roleDefinition.Permissions.Union(permissions).ToArray();

            var newRoleDefinition = RoleDefinition.Create("Core", role, roleDefinition.DisplayName, newPermissions);

            // Same rule as for profiles: if a concurrent change happened, the grant is made again.
            if (!roles.TryUpdate(key, newRoleDefinition, roleDefinition))
            {
                GrantPermissionsForRole(role, permissions);
            }
        }

        public void RegisterPermission(ProfilePermission permission)
        {
            // Registers a profile permission and its descendants without attaching it to any
            // profile.
            AddProfilePermissions(permission);
        }

        private void AddProfilePermissions(params ProfilePermission[] permissions)
        {
            var flattenPermissions = new List<PermissionDefinition>();
            foreach (var permission in permissions)
            {
                // The first permission registered under a name wins; later ones with the same name
                // are ignored.
                profilePermissions.TryAdd(permission.Name, permission);
                FlattenPermissions(permission.ChildPermissions, flattenPermissions);
            }
            // Only descendants are passed on. The top-level permissions were already stored above,
            // so a child that also appears at top level in the same call is not recorded as
            // unregistered.
            AddUnregisteredProfilePermissions(flattenPermissions);
        }

        private void AddRolePermissions(params ApplicationPermission[] permissions)
        {
            foreach (var permission in permissions)
            {
                rolePermissions.TryAdd(permission.Name, permission);
            }
        }

        private void AddUnregisteredProfilePermissions(List<PermissionDefinition> childPermissions)
        {

            foreach (var childPermission in childPermissions)
            {
                if (!profilePermissions.ContainsKey(childPermission.Name))
                {
                    unregisteredProfilePermissions.TryAdd(childPermission.Name, (ProfilePermission)childPermission);
                }
            }

        }

        /// <summary>
        /// Depth-first: each level's children are appended before recursing into them. For A with
        /// children B (which has child C) and D, the list is B, D, C.
        /// </summary>
        private void FlattenPermissions(IReadOnlyCollection<PermissionDefinition> childPermissions, List<PermissionDefinition> flattenPermissions)
        {
            flattenPermissions.AddRange(childPermissions);
            foreach (var childPermission in childPermissions)
            {
                FlattenPermissions(childPermission.ChildPermissions, flattenPermissions);
            }
        }
    }
}
