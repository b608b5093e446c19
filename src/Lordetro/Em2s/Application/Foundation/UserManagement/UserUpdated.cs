/*
 * Immutable message that carries only the id of the updated user, exposed through IUserUpdated.
 */
using Lordetro.Em2s.Application.Web.API.Abstractions.UserManagement;
using Lordetro.Em2s.Bus;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

internal class UserUpdated : IUserUpdated
{
    public UserUpdated(string userId)
    {
        UserId = userId;
    }

    public string UserId { get; }
}
