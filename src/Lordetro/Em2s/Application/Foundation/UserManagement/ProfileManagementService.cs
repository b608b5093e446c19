/*
 * Lists, creates, updates and deletes custom profiles by merging the fixed system profiles from
 * the authorization configuration with user-defined profiles stored in the authorization
 * repository. Each repository operation runs inside a callback given to the root service
 * provider's RunUnderServiceScopeAsync, and the repository is used only inside that callback.
 * Create and update first load the merged list to reject clashing display names. They then write
 * the profile and read it back through another scoped call to return it. Profiles read back this
 * way are always marked as user-defined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;

using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.UserManagement;

namespace Lordetro.Em2s.Application.Foundation.UserManagement
{
	internal class ProfileManagementService : IProfileManagementService
	{
		private readonly IAuthorizationConfiguration authorizationConfiguration;
		private readonly IRootServiceProvider rootServiceProvider;

		public ProfileManagementService(IAuthorizationConfiguration authorizationConfiguration, IRootServiceProvider rootServiceProvider)
		{
			this.authorizationConfiguration = authorizationConfiguration;
			this.rootServiceProvider = rootServiceProvider;
		}

		public Task<IReadOnlyCollection<CustomProfilePermission>> GetPermissionsAsync()
		{
			// Permissions come only from configuration, and each permission's Name becomes the Id
			// that callers see.
			return Task.FromResult(authorizationConfiguration.ProfilePermissions.Values.Select(p => new CustomProfilePermission
			{
				Id = p.Name,
				DisplayName = p.DisplayName,
			}).ToList() as IReadOnlyCollection<CustomProfilePermission>);
		}

		public async Task<IReadOnlyCollection<CustomProfile>> GetAllAsync()
		{
			return await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, IReadOnlyCollection<CustomProfile>>(async authorizationRepository => await GetAllInternalAsync(authorizationRepository));
		}

		public async Task<CustomProfile> CreateAsync(CustomProfileCreationRequest customProfile)
		{
			return await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, CustomProfile>(async authorizationRepository =>
			{
				var profiles = await GetAllInternalAsync(authorizationRepository);
				// The name check covers both system and user-defined profiles and ignores case
				// using the invariant culture, so "Admin" and "admin" collide.
				if(profiles.Where(p => p.DisplayName.Equals(customProfile.DisplayName, StringComparison.InvariantCultureIgnoreCase)).Any())
					throw new ArgumentException($"Profile with display name '{customProfile.DisplayName}' already exists.");

				// The new id is a fresh GUID string and does not depend on the display name.
				string createdProfileId = Guid.NewGuid().ToString();
				await authorizationRepository.CreateProfileAsync(new UserDefinedProfile
				{
					Id = createdProfileId,
					DisplayName = customProfile.DisplayName,
					Permissions = customProfile.Permissions
				});
				// The read-back goes through GetUserProfile, which makes its own
				// RunUnderServiceScopeAsync call; the result is treated as non-null.
				var createdProfile = await GetUserProfile(createdProfileId);
				return createdProfile!;
			});
		}

		public async Task<CustomProfile?> UpdateAsync(CustomProfileUpdateRequest profile)
		{
			return await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, CustomProfile?>(async authorizationRepository =>
			{
				var profiles = await GetAllInternalAsync(authorizationRepository);
				// The profile's own entry is left out by id before names are compared. Keeping the
				// same display name on update is therefore allowed, but taking another profile's
				// name, including a system profile's, is rejected.
				if(profiles.Where(p => !p.Id.Equals(profile.Id, StringComparison.InvariantCultureIgnoreCase)).Where(p => p.DisplayName.Equals(profile.DisplayName, StringComparison.InvariantCultureIgnoreCase)).Any())
					throw new ArgumentException($"Profile with display name '{profile.DisplayName}' already exists.");

				await authorizationRepository.UpdateProfileAsync(new UserDefinedProfile
				{
					Id = profile.Id,
					DisplayName = profile.DisplayName,
					Permissions = profile.Permissions
				});
				// Returns null if the repository has no profile with this id after the update.
				return await GetUserProfile(profile.Id);
			});
		}

		public async Task<bool> DeleteAsync(string profileId)
		{
			// Whatever the repository returns is passed straight through.
			return await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, bool>(async authorizationRepository => await authorizationRepository.DeleteProfileAsync(profileId));
		}

		private async Task<CustomProfile?> GetUserProfile(string profileId)
		{
			return await rootServiceProvider.RunUnderServiceScopeAsync<IAuthorizationRepository, CustomProfile?>(async authorizationRepository =>
			{
				var profile = await authorizationRepository.GetProfileAsync(profileId);
				// The Id comes from the argument rather than the stored record, and UserDefined is
				// always set to true.
				return profile is not null ? new CustomProfile
				{
					Id = profileId,
					DisplayName = profile.DisplayName,
					Permissions = profile.Permissions,
					UserDefined = true
				} : null;
			});
		}

		private async Task<IReadOnlyCollection<CustomProfile>> GetAllInternalAsync(IAuthorizationRepository authorizationRepository)
		{
			// For system profiles, only the permission names are exposed. User-defined profiles
			// keep their stored permission list as it is.
			var systemProfiles = authorizationConfiguration.Profiles.Values
				.Select(p => new CustomProfile
				{
					Id = p.Name,
					DisplayName = p.DisplayName,
					Permissions = p.Permissions.Select(perm => perm.Name).ToList(),
					UserDefined = false,
				});
			var userDefinedProfiles = (await authorizationRepository.GetProfilesAsync(new UserDefinedProfileQuery()))
				.Select(p => new CustomProfile
				{
					Id = p.Id,
					DisplayName = p.DisplayName,
					Permissions = p.Permissions,
					UserDefined = true,
				});
			// System profiles come first, then user-defined ones. ToList fills the list from both
			// lazy sequences while the repository is still in use inside the caller's scope.
			return systemProfiles.Concat(userDefinedProfiles).ToList();
		}
	}
}
