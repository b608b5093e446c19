namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Configures the behavior of the workspace
/// </summary>
public class ConfigurationOptions
{
    /// <summary>
    /// States that the application is launched in a multiuser environment
    /// </summary>
    public bool MultiUsersConfiguration { get; set; }

    /// <summary>
    /// The caching options
    /// </summary>
    public CacheOptions CacheOptions { get; set; } = new();
}
