/*
 * Treats two profile definitions as equal when their runtime types and Names match, ignoring every
 * other member. There is one shared Instance because the constructor is private. A null Name
 * hashes to 0.
 */
using System.Collections.Generic;

using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.UserManagement
{
	internal class ProfileDefinitionIdComparer : IEqualityComparer<ProfileDefinition>
	{
		public static ProfileDefinitionIdComparer Instance { get; } = new();

		private ProfileDefinitionIdComparer()
		{
		}

		public bool Equals(ProfileDefinition? x, ProfileDefinition? y)
		{
			if(ReferenceEquals(x, y))
				return true;
			if(x == null)
				return false;
			if(y == null)
				return false;
			if(x.GetType() != y.GetType())
				return false;
			return x.Name == y.Name;
		}

		public int GetHashCode(ProfileDefinition obj)
		{
			return obj.Name?.GetHashCode() ?? 0;
		}

	}
}
