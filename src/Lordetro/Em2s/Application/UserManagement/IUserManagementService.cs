namespace Lordetro.Em2s.Application.UserManagement;

/// <summary>
/// The users of the application: their accounts on the identity server, with their roles and
/// profiles kept by the application. User ids are user names.
/// </summary>
public interface IUserManagementService
{
    /// <summary>
    /// A user the identity server already knows is updated and registered in the application; the
    /// password is then left as it is.
    /// </summary>
    Task<User> AddAsync(User user, string password);

    /// <summary>
    /// The current user's own password.
    /// </summary>
    Task ChangePasswordAsync(string oldPassword, string newPassword);

    /// <summary>
    /// Unregisters the user from the application and removes their roles and profiles.
    /// </summary>
    Task DeleteAsync(string userId);

    Task<User> GetCurrentUserAsync();

    Task<UserManagementSettings> GetUserManagementSettings();

    Task<User?> GetUserAsync(string userId);

    Task<User?> GetUserFromLdapAsync(string userId);

    /// <summary>
    /// The users of the application the current user may manage or view.
    /// </summary>
    Task<User[]> GetUsersAsync();

    Task ResetPasswordAsync(string userId, string newPassword);

    Task UpdateAsync(User user);

    Task<bool> CanBeManagedByCurrentUser(User user);
}
