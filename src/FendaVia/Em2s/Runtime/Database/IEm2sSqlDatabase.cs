namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// Representation of a <see cref="IRuntimeModule"/>'s sql database state.
/// </summary>
public interface IEm2sSqlDatabase
{
    /// <summary>
    /// Gets the current database version of a component.
    /// </summary>
    /// <param name="componentName">The component's name.</param>
    /// <returns>
    /// The database version of a component, null if the database hasn't been synced with any component version
    /// (freshly generated).
    /// </returns>
    public ComponentDatabaseVersion? GetComponentDatabaseVersion(string componentName);

    /// <summary>
    /// Checks that the database version is compatible with all modules versions.
    /// </summary>
    public void CheckComponentsDatabaseVersion();

    /// <summary>
    /// Run script from <paramref name="script" /> content.
    /// </summary>
    /// <param name="connectionString">The database connection string.</param>
    /// <param name="script">The script content.</param>
    public void RunScript(string connectionString, string script);
}
