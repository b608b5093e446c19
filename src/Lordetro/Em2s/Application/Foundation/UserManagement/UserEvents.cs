/*
 * Immutable event objects that carry only the id of a user who was created or deleted,
 * implementing the shared user event interfaces.
 */
using Lordetro.Em2s.Application.Web.API.Abstractions.UserManagement;
using Lordetro.Em2s.Bus;

namespace Lordetro.Em2s.Application.Foundation.UserManagement
{
	internal class UserCreated : IUserCreated
	{
		public UserCreated(string userId)
		{
			UserId = userId;
		}

		public string UserId { get; }
	}

	internal class UserDeleted : IUserDeleted
	{
		public UserDeleted(string userId)
		{
			UserId = userId;
		}

		public string UserId { get; }
	}
}
