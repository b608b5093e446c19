/*
 * Registers the default notification stack: the YAML template provider as a singleton and the
 * Mustache renderer as transient, so each resolution gets a new renderer.
 */
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.Notification.Template;

namespace Lordetro.Em2s.Application.Notification;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddDefaultNotificationTemplate(this IServiceCollection services)
    {
        services.AddYamlNotificationTemplates();
        services.AddTransient<INotificationTemplateRenderer, MustacheNotificationTemplateRenderer>();
        return services;
    }
}
