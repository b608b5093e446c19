/*
 * Registers the acquisition services as transient, so each resolved AcquisitionService receives
 * its own AcquisitionStatusProvider and, with it, an empty connector status cache.
 */
using System.Diagnostics.CodeAnalysis;
using Lordetro.Em2s.Application.Monitoring.Acquisition;

namespace Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;

[ExcludeFromCodeCoverage]
internal static class AcquisitionSetupExtensions
{
    public static IServiceCollection AddAcquisition(this IServiceCollection services)
    {
        services.AddTransient<IAcquisitionService, AcquisitionService>();
        services.AddTransient<IAcquisitionCustomColumnManager, AcquisitionCustomColumnManager>();
        services.AddTransient<IAcquisitionDelayProvider, AcquisitionDelayProvider>();
        services.AddTransient<AcquisitionStatusProvider>();
        services.AddTransient<AcquisitionExporter>();
        return services;
    }
}
