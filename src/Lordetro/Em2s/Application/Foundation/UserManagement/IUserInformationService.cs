namespace Lordetro.Em2s.Application.Foundation.UserManagement;

/// <summary>
/// Service to retrieve user information.
/// </summary>
public interface IUserInformationService
{
    /// <summary>
    /// Get information of a user by his user name.
    /// </summary>
    Task<UserInformation?> GetInformationAsync(string userName, CancellationToken cancellationToken = default);
}
