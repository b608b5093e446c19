/*
 * Binds the template options to their configuration section and registers the folder that template
 * files are read from.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Notification.Template;

internal static class NotificationTemplateFolderSetupExtensions
{
    /// <summary>
    /// Gives the template provider the folder of the setting Notification:TemplateFolder.
    /// </summary>
    public static IServiceCollection AddNotificationTemplateFolder(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<NotificationTemplateOptions>(configuration.GetSection(NotificationTemplateOptions.Key));
        // As a singleton, the folder is built once, when it is first resolved, so its path is
        // fixed from then on.
        services.AddSingleton<INotificationTemplateFileProvider, NotificationTemplateFolder>();

        return services;
    }
}
