using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// Users edit the configuration of assets, the only context there is.
/// </summary>
internal sealed class ConfigurationUserScope : IConfigurationUserScope
{
    public ConfigurationUserContext GetContext()
    {
        return ConfigurationUserContext.Asset;
    }
}
