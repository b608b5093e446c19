using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// Gives the context in which the current user works on the configuration.
/// </summary>
public interface IConfigurationUserScope
{
    ConfigurationUserContext GetContext();
}
