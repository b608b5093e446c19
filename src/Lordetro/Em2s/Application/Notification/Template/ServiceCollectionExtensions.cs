/*
 * Registers the YAML-backed template provider as the one shared INotificationTemplateProvider for
 * the container and returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Notification.Template;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddYamlNotificationTemplates(this IServiceCollection services)
    {
        services.AddSingleton<INotificationTemplateProvider, YamlNotificationTemplateProvider>();
        return services;
    }
}
