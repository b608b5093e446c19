/*
 * Checks the guard that compares the platform component's version stored in the database with the
 * version the code expects. One test runs the check on the freshly reset schema. The other
 * rewrites the stored version with a direct SQL update and expects the check to throw with the
 * stored number in its message. It then restores the stored value.
 */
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
[Collection("Database")]
public class Em2sSqlDatabaseTests
{
    /// <summary>
    /// The shared test database, which the constructor resets before each test.
    /// </summary>
    private readonly Em2sSqlDatabase database = TestDatabase.Database;

    public Em2sSqlDatabaseTests()
    {
        TestDatabase.Reset();
    }

    [Fact]
    public void CheckPassesOnceTheSchemaIsApplied()
    {
        // The test passes when this call throws nothing.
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
            // Restores the expected version even when an assert fails, so later tests in the
            // collection still pass the check.
            SetPlatformVersion(Em2sSqlDatabase.PlatformDatabaseVersion);
        }
    }

    private void SetPlatformVersion(int version)
    {
        using NpgsqlConnection connection = new(TestDatabase.ConnectionString);
        connection.Open();
        using NpgsqlCommand command = new("UPDATE component_database_version SET version = @version WHERE component_name = @name", connection);
        command.Parameters.AddWithValue("version", version);
        command.Parameters.AddWithValue("name", Em2sSqlDatabase.PlatformComponentName);
        command.ExecuteNonQuery();
    }
}
