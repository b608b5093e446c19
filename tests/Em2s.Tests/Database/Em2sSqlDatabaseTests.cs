using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using Xunit;

namespace Em2s.Tests.Database;

/// <summary>
/// Runs against the local PostgreSQL; the connection string can be overridden with the
/// environment variable ConnectionStrings__DefaultEm2sPostgresRepository.
/// </summary>
public class Em2sSqlDatabaseTests
{
    private readonly string connectionString;
    private readonly Em2sSqlDatabase database;

    public Em2sSqlDatabaseTests()
    {
        IConfiguration configuration = new ConfigurationBuilder()
            .AddInMemoryCollection([new("ConnectionStrings:DefaultEm2sPostgresRepository", "Host=localhost;Username=em2s;Password=em2s;Database=em2s")])
            .AddEnvironmentVariables()
            .Build();
        connectionString = configuration.GetConnectionString("DefaultEm2sPostgresRepository")!;
        database = new Em2sSqlDatabase(configuration, new Em2sRuntimeOptions(new ServiceCollection(), configuration),
            new Em2sRuntimeConfiguration { DatabaseType = DatabaseType.PostgreSQL }, NullLogger<Em2sSqlDatabase>.Instance);
        database.RunScript(connectionString, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Em2sSchema.sql")));
    }

    [Fact]
    public void CheckPassesOnceTheSchemaIsApplied()
    {
        database.CheckComponentsDatabaseVersion();
    }

    [Fact]
    public void CheckThrowsWhenTheDatabaseHoldsAnotherVersion()
    {
        SetPlatformVersion(Em2sSqlDatabase.PlatformDatabaseVersion + 1);
        try
        {
            InvalidOperationException exception = Assert.Throws<InvalidOperationException>(database.CheckComponentsDatabaseVersion);
            Assert.Contains($"version {Em2sSqlDatabase.PlatformDatabaseVersion + 1}", exception.Message);
        }
        finally
        {
            SetPlatformVersion(Em2sSqlDatabase.PlatformDatabaseVersion);
        }
    }

    private void SetPlatformVersion(int version)
    {
        using NpgsqlConnection connection = new(connectionString);
        connection.Open();
        using NpgsqlCommand command = new("UPDATE component_database_version SET version = @version WHERE component_name = @name", connection);
        command.Parameters.AddWithValue("version", version);
        command.Parameters.AddWithValue("name", Em2sSqlDatabase.PlatformComponentName);
        command.ExecuteNonQuery();
    }
}
