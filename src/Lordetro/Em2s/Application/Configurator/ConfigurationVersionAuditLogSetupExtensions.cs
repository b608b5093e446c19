using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Audit;

namespace Lordetro.Em2s.Application.Configurator;

internal static class ConfigurationVersionAuditLogSetupExtensions
{
    /// <summary>
    /// Registers the entries the runtime version manager writes, so they are shown with their
    /// display names.
    /// </summary>
    public static RuntimeInitializationContext RegisterConfigurationVersionAuditLogTypes(this RuntimeInitializationContext context)
    {
        context.Features.Audit(options => options
            .RegisterAuditLogType(ConfigurationVersionAuditLogDefinitions.ConfigurationVersionStarted)
            .RegisterAuditLogType(ConfigurationVersionAuditLogDefinitions.ConfigurationVersionApplied));

        return context;
    }
}
