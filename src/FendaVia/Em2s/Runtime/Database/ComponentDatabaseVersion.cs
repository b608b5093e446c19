namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// The schema version a database holds for one component.
/// </summary>
public class ComponentDatabaseVersion
{
    /// <summary>
    /// Creates a new instance of <see cref="ComponentDatabaseVersion"/>
    /// </summary>
    /// <param name="componentName">The component's name.</param>
    /// <param name="version">The schema version recorded for the component.</param>
    public ComponentDatabaseVersion(string componentName, int version)
    {
        ComponentName = componentName;
        Version = version;
    }

    /// <summary>
    /// The component's name.
    /// </summary>
    public string ComponentName { get; }

    /// <summary>
    /// The schema version recorded for the component.
    /// </summary>
    public int Version { get; }
}
