using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Runtime;

public static class ConfigurationFeatureExtensions
{
    /// <summary>
    /// The setting Em2s:Features:{feature}; off when absent.
    /// </summary>
    public static bool IsFeatureEnabled(this IConfiguration configuration, string feature)
    {
        return configuration.GetValue<bool>($"Em2s:Features:{feature}");
    }
}
