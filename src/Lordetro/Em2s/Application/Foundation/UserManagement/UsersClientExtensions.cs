/*
 * Looks up a user by name and turns a 404 ApiException into null, so an unknown user is not
 * treated as an error. Any other status or exception still propagates.
 */
using Lordetro.Em2s.Identity.HttpClients;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

public static class UsersClientExtensions
{
    public static async Task<UserResponseModel?> TryGetUserAsync(
        this IUsersClient client,
        string userName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // captured context.
            return await client.GetUserAsync(userName, cancellationToken)
                               .ConfigureAwait(false);
        }
        catch (ApiException e)
            when (e.StatusCode == 404)
        {
            return null;
        }
    }
}
