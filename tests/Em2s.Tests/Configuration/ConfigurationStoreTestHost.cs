/*
 * Builds a minimal service provider for the configuration store tests. It resets the configuration
 * tables, registers the test database settings, a fixed clock, the given singleton entity types
 * and the cache switch, then adds the configuration store. The extension methods open a repository
 * for a version, or delete an entity row directly in PostgreSQL so that tests can tell cache reads
 * apart from database reads.
 */
using Em2s.Tests.License;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Npgsql;

namespace Em2s.Tests.Configuration;

/// <summary>
/// The configuration store as AddConfigurationStore registers it, on the local PostgreSQL with the
/// schema applied and the configuration tables emptied.
/// </summary>
internal static class ConfigurationStoreTestHost
{
    /// <summary>
    /// The fixed time returned by the FixedTimeService registered below.
    /// </summary>
    public static readonly DateTime Now = new(2025, 3, 1, 8, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Each call resets the tables first, so every provider starts from an empty store; the caller
    /// owns the returned provider.
    /// </summary>
    public static ServiceProvider Create(bool enableCache = false, params Type[] singletonEntityTypes)
    {
        TestDatabase.Reset("simulation", "configuration_entity", "configuration_version");

        var executionConfiguration = new ExecutionApplicationConfiguration();

        foreach (Type type in singletonEntityTypes)
        {
            executionConfiguration.SingletonEntityTypes.Add(type);
        }

        return new ServiceCollection()
            .AddSingleton(TestDatabase.Configuration)
            .AddSingleton(TestDatabase.Options)
            .AddSingleton<ITimeService>(new FixedTimeService(Now))
            .AddSingleton(executionConfiguration)
            .AddSingleton(Options.Create(new CacheOptions { EnableCache = enableCache }))
            .AddConfigurationStore()
            .BuildServiceProvider();
    }

    public static IConfigurationRepository Repository(this IServiceProvider services, ConfigurationVersion version)
    {
        return services.GetRequiredService<IConfigurationRepositoriesFactory>().CreateConfigurationRepository(version);
    }

    /// <summary>
    /// Deletes an entity row behind the store's back.
    /// </summary>
    public static void DeleteRow(this IServiceProvider services, int versionId, Guid entityId)
    {
        // Uses its own connection, bypassing the store and any cache, so only the database row is
        // removed.
        using var connection = new NpgsqlConnection(TestDatabase.ConnectionString);
        connection.Open();
        // The row is matched on both the version id and the entity id.
        using var command = new NpgsqlCommand("DELETE FROM configuration_entity WHERE version_id = @versionId AND id = @id", connection);
        command.Parameters.AddWithValue("versionId", versionId);
        command.Parameters.AddWithValue("id", entityId);
        command.ExecuteNonQuery();
    }
}
