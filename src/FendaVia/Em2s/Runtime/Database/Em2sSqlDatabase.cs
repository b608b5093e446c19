/*
 * Works with the platform's PostgreSQL database: it reads a component's recorded schema version,
 * checks the platform's own version, and runs SQL scripts. Every public operation first requires
 * the configured database type to be PostgreSQL. Connections for reading versions come from
 * PlatformDatabaseConnection, while RunScript uses the connection string it is given.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Runtime.Configuration;
using Npgsql;

namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// The PostgreSQL database of the platform, reached through the connection string named by
/// <see cref="Em2sRuntimeOptions.PostGreConnectionStringName"/>. Its schema is Em2sSchema.sql.
/// </summary>
internal class Em2sSqlDatabase : IEm2sSqlDatabase
{
    /// <summary>
    /// The component name under which the platform records its own schema version.
    /// </summary>
    internal const string PlatformComponentName = "Em2s";

    /// <summary>
    /// The version Em2sSchema.sql inserts for <see cref="PlatformComponentName"/>.
    /// </summary>
    internal const int PlatformDatabaseVersion = 1;

    /// <summary>
    /// The connection string is read once, when this service is constructed. A missing string fails
    /// only when a connection is opened.
    /// </summary>
    private readonly PlatformDatabaseConnection database;
    private readonly DatabaseType databaseType;
    private readonly ILogger<Em2sSqlDatabase> logger;

    public Em2sSqlDatabase(IConfiguration configuration, Em2sRuntimeOptions options, Em2sRuntimeConfiguration runtimeConfiguration, ILogger<Em2sSqlDatabase> logger)
    {
        database = new PlatformDatabaseConnection(configuration, options);
        databaseType = runtimeConfiguration.DatabaseType;
        this.logger = logger;
    }

    public ComponentDatabaseVersion? GetComponentDatabaseVersion(string componentName)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(componentName, nameof(componentName));
        // With any database type other than PostgreSQL this throws NotSupportedException before
        // any connection is attempted.
        EnsurePostgreSql();

        using NpgsqlConnection connection = database.Open();
        using NpgsqlCommand command = new("SELECT version FROM component_database_version WHERE component_name = @componentName", connection);
        command.Parameters.AddWithValue("componentName", componentName);

        try
        {
            // With no matching row, ExecuteScalar gives null, which is not an int, so the result
            // is null and means no version.
            return command.ExecuteScalar() is int version ? new ComponentDatabaseVersion(componentName, version) : null;
        }
        catch (PostgresException exception) when (exception.SqlState == PostgresErrorCodes.UndefinedTable)
        {
            // A database the schema was never applied to is a fresh one: it holds no version.
            return null;
        }
    }

    /// <summary>
    /// This needs an exact match: a database at version 2 fails against PlatformDatabaseConnection
    /// version 1 just as one at version 0 would. A fresh database without the table also fails,
    /// through the null branch.
    /// </summary>
    public void CheckComponentsDatabaseVersion()
    {
        ComponentDatabaseVersion? current = GetComponentDatabaseVersion(PlatformComponentName);

        if (current is null)
        {
            throw new InvalidOperationException($"The database holds no version for component '{PlatformComponentName}': apply Em2sSchema.sql to it");
        }

        if (current.Version != PlatformDatabaseVersion)
        {
            throw new InvalidOperationException($"The database holds version {current.Version} of component '{PlatformComponentName}' but this program needs version {PlatformDatabaseVersion}");
        }

        logger.LogInformation("Database version {Version} of component {Component} checked", current.Version, PlatformComponentName);
    }

    /// <summary>
    /// The script is sent as a single command on its own connection, which is opened from the given
    /// string and not from the configured one.
    /// </summary>
    public void RunScript(string connectionString, string script)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));
        ValidationHelper.IsNotNullOrWhiteSpace(script, nameof(script));
        EnsurePostgreSql();

        using NpgsqlConnection connection = new(connectionString);
        connection.Open();
        using NpgsqlCommand command = new(script, connection);
        command.ExecuteNonQuery();
    }

    private void EnsurePostgreSql()
    {
        if (databaseType != DatabaseType.PostgreSQL)
        {
            throw new NotSupportedException($"Database type {databaseType} is not supported: set Em2s:DatabaseType to {DatabaseType.PostgreSQL}");
        }
    }
}
