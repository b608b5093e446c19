/*
 * Registers the message area services. The service class is registered as transient under both of
 * its interfaces, so each resolution creates a separate instance. These instances share the
 * singleton translator, hub manager and culture group manager, while each gets its own transient
 * notification manager.
 */
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.MessageArea;
using Lordetro.Em2s.Application.Web.API.MessageArea;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;
public static class MessageAreaSetupExtensions
{
    public static IServiceCollection AddMessageArea(this IServiceCollection services)
    {
        services.AddTransient<IMessageAreaService, MessageAreaService>()
            .AddTransient<IMessageAreaNotificationPublisher, MessageAreaService>()
            .AddSingleton<HubCultureGroupManager>()
            .AddSingleton<MessageAreaNotificationTranslator>()
            .AddSingleton<MessageAreaHubManager>()
            .AddTransient<MessageAreaNotificationManager>();

        return services;
    }
}
