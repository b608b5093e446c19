namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Tells visits of persisted objects which objects have already been seen.
/// </summary>
public class ConfigurationPersistableObjectVisitorContext
{
    public static ConfigurationPersistableObjectVisitorContext Instance { get; } = new();
}
