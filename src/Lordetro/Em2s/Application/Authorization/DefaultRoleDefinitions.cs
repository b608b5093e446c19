namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// The platform's roles.
/// </summary>
public enum DefaultRoleDefinitions
{
    /// <summary>
    /// Granted everything; also given to the identity server's administrators of the application.
    /// </summary>
    Administrator,

    /// <summary>
    /// Edits the configuration.
    /// </summary>
    Configurator,
}
