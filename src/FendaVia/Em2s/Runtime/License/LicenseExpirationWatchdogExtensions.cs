/*
 * Registers the license-expiration pieces: the notification definition as a singleton, the
 * notification manager as transient, resolved per scope by the watchdog, and the watchdog as a
 * hosted service.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.MessageArea;

namespace FendaVia.Em2s.Runtime.License;

[ExcludeFromCodeCoverage]
internal static class LicenseExpirationWatchdogExtensions
{
    internal static IServiceCollection AddLicenseExpirationWatchdog(this IServiceCollection services)
    {
        services.AddSingleton(LicenseExpirationNotificationManager.LicenseExpirationNotificationDefinition);
        services.AddTransient<ILicenseExpirationNotificationManager, LicenseExpirationNotificationManager>();
        services.AddHostedService<LicenseExpirationWatchDog>();
        return services;
    }
}
