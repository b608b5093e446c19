// Stands in for the identity server API client of the signed-in user's own account.
namespace Lordetro.Em2s.Identity.HttpClients;

public interface IUserClient
{
    Task<UserResponseModel> GetCurrentUserAsync();

    /// <summary>
    /// A wrong old password gives an <see cref="ApiException"/> with status 400.
    /// </summary>
    Task ChangePasswordAsync(PasswordChangeModel body);
}
