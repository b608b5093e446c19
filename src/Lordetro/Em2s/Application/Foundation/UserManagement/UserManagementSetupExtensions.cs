/*
 * Wires up user management in two steps. The first registers identity API clients and the user
 * services. The second wraps the registered user-management service in an audit-logging decorator
 * and registers four user audit log types. Decorate wraps an existing registration, so
 * AddUserManagement must run before RegisterUserManagementAuditLogs.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Extensions;
using Lordetro.Em2s.Application.UserManagement;
using Lordetro.Em2s.Identity;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

internal static class UserManagementSetupExtensions
{
    public static IServiceCollection AddUserManagement(this IServiceCollection services,
                                                       IConfiguration configuration)
    {
        services.AddEm2sIdentityApiClients(configuration);
        // The user-management and user-information services are shared singletons, while the
        // permission and profile services are created on each resolution.
        services.AddSingleton<IUserManagementService, UserManagementService>();
        services.AddSingleton<IUserInformationService, UserInformationService>();
        services.AddTransient<ICurrentUserManageablePermissions, CurrentUserManageablePermissions>();
        services.AddTransient<IProfileManagementService, ProfileManagementService>();

        return services;
    }

    public static RuntimeInitializationContext RegisterUserManagementAuditLogs(this RuntimeInitializationContext context)
    {
        context.Services.Decorate<IUserManagementService, UserManagementServiceAuditLogDecorator>();

        // Each user event to be audited needs its log type registered here.
        context.Features.Audit(options =>
        {
            options.RegisterAuditLogType(UserAuditLogDefinitions.UserAdded);
            options.RegisterAuditLogType(UserAuditLogDefinitions.UserDeleted);
            options.RegisterAuditLogType(UserAuditLogDefinitions.UserUpdated);
            options.RegisterAuditLogType(UserAuditLogDefinitions.UserPasswordChanged);
        });

        return context;
    }
}
