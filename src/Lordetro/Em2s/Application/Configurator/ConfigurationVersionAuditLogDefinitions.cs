using FendaVia.Em2s;
using Lordetro.Em2s.Application.Audit;

namespace Lordetro.Em2s.Application.Configurator;

/// <summary>
/// Audit entries written when the runtime switches configuration versions.
/// </summary>
public static class ConfigurationVersionAuditLogDefinitions
{
    public static readonly AuditLogCategory ConfigurationVersionLog =
        AuditLogCategory.Create("ConfigurationVersionLog", LocalizableString.FromString("Configuration versions"));

    /// <summary>
    /// Parameter: {0} the version name.
    /// </summary>
    public static readonly AuditLogActionDefinition ConfigurationVersionStarted =
        AuditLogActionDefinition.Create(ConfigurationVersionLog,
                                        "ConfigurationVersionStarted",
                                        LocalizableString.FromString("Configuration version {0} started."));

    /// <summary>
    /// Parameters: {0} the applied version name, {1} the number of validation warnings,
    /// {2} the name of the version opened after it.
    /// </summary>
    public static readonly AuditLogActionDefinition ConfigurationVersionApplied =
        AuditLogActionDefinition.Create(ConfigurationVersionLog,
                                        "ConfigurationVersionApplied",
                                        LocalizableString.FromString("Configuration version {0} applied with {1} warning(s); version {2} opened."));
}
