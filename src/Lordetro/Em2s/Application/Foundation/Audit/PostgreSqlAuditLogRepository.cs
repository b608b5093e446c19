/*
 * Writes and reads audit entries in PostgreSQL, opening a new connection for each call from the
 * platform database connection built once from configuration and runtime options. CreateAsync
 * inserts one row, with the parameters serialized as typed JSON into a jsonb column. GetLogsAsync
 * builds a WHERE clause from whichever of the query's time bounds and user are set, then maps each
 * row back and deserializes the parameters with the matching helper. Both calls validate their
 * argument first and dispose the connection and command when done.
 */
using FendaVia.Em2s.Runtime.Database;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application.Audit;
using Npgsql;
using NpgsqlTypes;

namespace Lordetro.Em2s.Application.Foundation.Audit;

/// <summary>
/// Keeps the audit entries in the table audit_log of the platform's PostgreSQL database, reached
/// through the connection string named by <see cref="Em2sRuntimeOptions.PostGreConnectionStringName"/>.
/// Each parameter is stored with its type's name, so it is read back with the type it was logged
/// with (the display formatting depends on it).
/// </summary>
internal sealed class PostgreSqlAuditLogRepository : IAuditLogRepository
{
    /// <summary>
    /// Each call opens its own connection from this and disposes it on return, so nothing is held
    /// between calls.
    /// </summary>
    private readonly PlatformDatabaseConnection database;

    public PostgreSqlAuditLogRepository(IConfiguration configuration, Em2sRuntimeOptions options)
    {
        database = new PlatformDatabaseConnection(configuration, options);
    }

    public async Task CreateAsync(AuditLogModel auditLogModel)
    {
        ValidationHelper.IsNotNull(auditLogModel, nameof(auditLogModel));

        await using var connection = await database.OpenAsync();
        await using NpgsqlCommand command = new(
            "INSERT INTO audit_log (log_time, user_name, category_key, action_key, parameters) VALUES (@logTime, @user, @categoryKey, @actionKey, @parameters)",
            connection);
        command.Parameters.AddWithValue("logTime", auditLogModel.LogTime);
        command.Parameters.AddWithValue("user", auditLogModel.User);
        command.Parameters.AddWithValue("categoryKey", auditLogModel.CategoryKey);
        command.Parameters.AddWithValue("actionKey", auditLogModel.ActionKey);
        // The database type is given explicitly so the serialized parameters go to the column as
        // jsonb instead of a type inferred from the value.
        command.Parameters.AddWithValue("parameters", NpgsqlDbType.Jsonb, StoredValues.SerializeTypedParameters(auditLogModel.Parameters));
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Newest first.
    /// </summary>
    public async Task<AuditLogModel[]> GetLogsAsync(AuditLogQuery query)
    {
        ValidationHelper.IsNotNull(query, nameof(query));

        await using var connection = await database.OpenAsync();
        await using NpgsqlCommand command = new() { Connection = connection };
        var conditions = new List<string>();

        // From is inclusive and To exclusive, so consecutive ranges such as [10:00, 11:00) and
        // [11:00, 12:00) never both return an entry logged at 11:00.
        if (query.From is not null)
        {
            conditions.Add("log_time >= @from");
            command.Parameters.AddWithValue("from", query.From.Value);
        }

        if (query.To is not null)
        {
            conditions.Add("log_time < @to");
            command.Parameters.AddWithValue("to", query.To.Value);
        }

        if (query.User is not null)
        {
            conditions.Add("user_name = @user");
            command.Parameters.AddWithValue("user", query.User);
        }

        // With no filter set there is no WHERE clause and every entry is returned; id breaks ties
        // between entries logged at the same time, which keeps the order stable.
        command.CommandText = "SELECT log_time, user_name, category_key, action_key, parameters FROM audit_log"
            + (conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions))
            + " ORDER BY log_time DESC, id DESC";

        var logs = new List<AuditLogModel>();
        await using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            logs.Add(new AuditLogModel
            {
                LogTime = reader.GetDateTime(0),
                User = reader.GetString(1),
                CategoryKey = reader.GetString(2),
                ActionKey = reader.GetString(3),
                Parameters = StoredValues.DeserializeTypedParameters(reader.GetString(4)),
            });
        }

        return logs.ToArray();
    }
}
