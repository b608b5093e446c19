namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// The kind of database server the runtime stores its data in.
/// </summary>
public enum DatabaseType
{
    /// <summary>
    /// Microsoft SQL Server (connection string named by Em2sRuntimeOptions.ConnectionStringName); not shipped.
    /// </summary>
    SqlServer,

    /// <summary>
    /// PostgreSQL (connection string named by Em2sRuntimeOptions.PostGreConnectionStringName).
    /// </summary>
    PostgreSQL
}
