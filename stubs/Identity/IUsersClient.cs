// Stands in for the identity server API client of user administration.
namespace Lordetro.Em2s.Identity.HttpClients;

/// <summary>
/// An unknown user gives an <see cref="ApiException"/> with status 404.
/// </summary>
public interface IUsersClient
{
    Task<UserResponseModel> GetUserAsync(string userName, CancellationToken cancellationToken = default);

    Task<ICollection<UserResponseModel>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The users registered in the application.
    /// </summary>
    Task<ICollection<UserWithFilteredClaimsModel>> GetAsync(string application);

    Task<UserResponseModel> GetUserFromLdapAsync(string userName);

    /// <summary>
    /// A user of that name already there gives status 409.
    /// </summary>
    Task PostAsync(UserRequestModel body);

    Task PutAsync(UserRequestModel body);

    Task ResetPasswordAsync(PasswordResetModel body);

    /// <summary>
    /// Unregisters the user from the application; the account stays.
    /// </summary>
    Task DeleteApplicationAsync(AppUserApplicationModel body);
}
