namespace FendaVia.Em2s;

public class ConfigurationUser
{
    public ConfigurationUser(string id, bool isAdministrator, ConfigurationUserContext context, string? displayName)
    {
        Id = id;
        IsAdministrator = isAdministrator;
        Context = context;
        DisplayName = displayName;
    }

    public string Id { get; }

    public bool IsAdministrator { get; }

    public ConfigurationUserContext Context { get; }

    public string? DisplayName { get; }

    /// <summary>
    /// The name shown to people: the display name when there is one, otherwise the identifier.
    /// </summary>
    public string UserName => DisplayName ?? Id;
}

public enum ConfigurationUserContext
{
    Asset
}

public interface IConfigurationUserIdentityProvider
{
    ConfigurationUser GetUser();
}

/// <summary>
/// The identity provider of the current scope (a request, a hub call).
/// </summary>
public interface IScopedConfigurationUserIdentityProvider : IConfigurationUserIdentityProvider
{
}
