/*
 * Builds one configuration, one set of runtime options and one SQL database object, and keeps them
 * in static properties so every database test class shares them. Reset puts the database in a
 * known state before a test: it runs the schema script copied beside the test binaries, then
 * truncates the tables it is given.
 */
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Em2s.Tests;

/// <summary>
/// The local PostgreSQL the tests run on; the connection string can be overridden with the
/// environment variable ConnectionStrings__DefaultEm2sPostgresRepository.
/// </summary>
internal static class TestDatabase
{
    /// <summary>
    /// Environment variables are added after the in-memory defaults, so a variable with the same
    /// key replaces the default, with a double underscore standing for the colon in the key.
    /// </summary>
    public static IConfiguration Configuration { get; } = new ConfigurationBuilder()
        .AddInMemoryCollection([
            new("ConnectionStrings:DefaultEm2sPostgresRepository", "Host=localhost;Username=em2s;Password=em2s;Database=em2s"),
            new("Em2s:DatabaseType", "PostgreSQL")])
        .AddEnvironmentVariables()
        .Build();

    public static Em2sRuntimeOptions Options { get; } = new(new ServiceCollection(), Configuration);

    /// <summary>
    /// Read from the configuration on each access, under the connection-string name the runtime
    /// options give.
    /// </summary>
    public static string ConnectionString => Configuration.GetConnectionString(Options.PostGreConnectionStringName)!;

    public static Em2sSqlDatabase Database { get; } = new(Configuration, Options,
        new Em2sRuntimeConfiguration { DatabaseType = DatabaseType.PostgreSQL }, NullLogger<Em2sSqlDatabase>.Instance);

    /// <summary>
    /// Applies the schema, then empties the given tables.
    /// </summary>
    public static void Reset(params string[] tables)
    {
        // The schema script runs before the truncate, so the named tables exist by the time
        // TRUNCATE reaches them.
        Database.RunScript(ConnectionString, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Em2sSchema.sql")));

        if (tables.Length > 0)
        {
            // RESTART IDENTITY also resets the sequences the truncated tables own, so generated
            // ids begin again in each test.
            Database.RunScript(ConnectionString, $"TRUNCATE {string.Join(", ", tables)} RESTART IDENTITY");
        }
    }
}
