/*
 * Registers the PostgreSQL settings service as scoped, giving one instance per DI scope, and
 * returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Settings;

internal static class UserSettingsSetupExtensions
{
    public static IServiceCollection AddUserSettings(this IServiceCollection services)
    {
        services.AddScoped<IUserSettingsService, PostgreSqlUserSettingsService>();

        return services;
    }
}
