using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Web.API.MessageArea;
using Lordetro.Em2s.Application.Web.API.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

internal static class MessageAreaDependenciesSetupExtensions
{
    /// <summary>
    /// What the message area needs beside AddMessageArea, AddSignalR, the user settings and the
    /// runtime's registrations (ITimeService, the platform database).
    /// </summary>
    public static IServiceCollection AddMessageAreaDependencies(this IServiceCollection services)
    {
        services.TryAddSingleton<IRootServiceProvider>(provider => new RootServiceProvider(provider));
        services.TryAddSingleton<WebApplicationTimeService>();
        services.AddScoped<IMessageAreaSystemMessageNotificationRepository, PostgreSqlSystemMessageNotificationRepository>();
        services.AddScoped<IMessageAreaManagementRepository, PostgreSqlMessageAreaManagementRepository>();

        return services;
    }
}
