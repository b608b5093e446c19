/*
 * Wraps another user management service and writes an audit log entry after each call that changes
 * users: add, password change, password reset, delete and update. Each of these awaits the wrapped
 * service first, so if it throws, the exception propagates and no entry is written. Read calls are
 * forwarded unchanged and write nothing to the log.
 */
using Microsoft.AspNetCore.Http;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.UserManagement;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

/// <summary>
/// Adds audit log calls to <see cref="IUserManagementService"/>
/// </summary>
internal class UserManagementServiceAuditLogDecorator : IUserManagementService
{
    /// <summary>
    /// The wrapped service that performs every operation; this class only adds logging around it.
    /// </summary>
    private readonly IUserManagementService decoratedService;
    private readonly IAuditLogService auditLogService;
    private readonly IHttpContextAccessor httpContextAccessor;

    public UserManagementServiceAuditLogDecorator(
        IUserManagementService decoratedService,
        IAuditLogService auditLogService,
        IHttpContextAccessor httpContextAccessor)
    {
        this.decoratedService = decoratedService;
        this.auditLogService = auditLogService;
        this.httpContextAccessor = httpContextAccessor;
    }

    public async Task<User> AddAsync(User user, string password)
    {
        var addedUser = await this.decoratedService.AddAsync(user, password);

        // The logged subject is the user name from the argument passed in, not from the returned
        // addedUser.
        await this.auditLogService.LogForCurrentUserAsync(
            UserAuditLogDefinitions.UserAdded,
            user.UserName);

        return addedUser;
    }

    public async Task ChangePasswordAsync(string oldPassword, string newPassword)
    {
        await this.decoratedService.ChangePasswordAsync(oldPassword, newPassword);
        
        // The subject is the signed-in user's name from the current HTTP context; it is null when
        // there is no context or identity.
        await this.auditLogService.LogForCurrentUserAsync(UserAuditLogDefinitions.UserPasswordChanged, this.httpContextAccessor.HttpContext?.User.Identity?.Name);
    }

    public async Task DeleteAsync(string userId)
    {
        await this.decoratedService.DeleteAsync(userId);

        await this.auditLogService.LogForCurrentUserAsync(UserAuditLogDefinitions.UserDeleted, userId);
    }

    /// <summary>
    /// Reads delegate directly and leave no audit trail.
    /// </summary>
    public Task<User> GetCurrentUserAsync() =>
        this.decoratedService.GetCurrentUserAsync();

    public Task<UserManagementSettings> GetUserManagementSettings() =>
        this.decoratedService.GetUserManagementSettings();

    public Task<User> GetUserAsync(string userId) =>
        this.decoratedService.GetUserAsync(userId);

    public Task<User> GetUserFromLdapAsync(string userId) =>
        this.decoratedService.GetUserFromLdapAsync(userId);

    public Task<User[]> GetUsersAsync() =>
        this.decoratedService.GetUsersAsync();

    public async Task ResetPasswordAsync(string userId, string newPassword)
    {
        await this.decoratedService.ResetPasswordAsync(userId, newPassword).ConfigureAwait(false);
        
        // Logs the same definition as ChangePasswordAsync, but with the target userId as the
        // subject rather than the caller's name.
        await this.auditLogService.LogForCurrentUserAsync(UserAuditLogDefinitions.UserPasswordChanged, userId);
    }

    public async Task UpdateAsync(User user)
    {
        await this.decoratedService.UpdateAsync(user);

        await this.auditLogService.LogForCurrentUserAsync(UserAuditLogDefinitions.UserUpdated, user.UserName);
    }
    
    public Task<bool> CanBeManagedByCurrentUser(User user) =>
        this.decoratedService.CanBeManagedByCurrentUser(user);
}
