/*
 * Creates and opens Npgsql connections from the connection string named in the runtime options,
 * synchronously or asynchronously. The caller owns each returned connection and must dispose of
 * it.
 */
using FendaVia.Em2s.Runtime.Configuration;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// Opens connections to the platform's PostgreSQL database, named by
/// <see cref="Em2sRuntimeOptions.PostGreConnectionStringName"/>.
/// </summary>
internal class PlatformDatabaseConnection
{
    private readonly string connectionStringName;
    private readonly string? connectionString;

    public PlatformDatabaseConnection(IConfiguration configuration, Em2sRuntimeOptions options)
    {
        connectionStringName = options.PostGreConnectionStringName;
        // The string is read at construction, so later changes to the configuration are not seen.
        connectionString = configuration.GetConnectionString(connectionStringName);
    }

    public NpgsqlConnection Open()
    {
        NpgsqlConnection connection = Create();
        connection.Open();

        return connection;
    }

    public async Task<NpgsqlConnection> OpenAsync(CancellationToken cancellationToken = default)
    {
        NpgsqlConnection connection = Create();
        await connection.OpenAsync(cancellationToken);

        return connection;
    }

    private NpgsqlConnection Create()
    {
        // The check is deferred to the time of use, so the class can be built without a connection
        // string. Each open attempt throws until one is set.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException($"The connection string '{connectionStringName}' is not set in the configuration (ConnectionStrings:{connectionStringName})");
        }

        return new NpgsqlConnection(connectionString);
    }
}
