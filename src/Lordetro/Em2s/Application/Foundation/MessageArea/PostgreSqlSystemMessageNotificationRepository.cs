/*
 * Creates, updates and lists system notices in PostgreSQL, and each call opens and disposes its
 * own connection from the configuration database. CreateAsync and UpdateAsync share WriteAsync,
 * which binds every column from the model, so the insert and the update convert values the same
 * way. GetAsync reads the columns back and reverses each conversion: severity from an integer,
 * parameters from typed JSON, attributes from a JSON string dictionary and the node id as
 * nullable.
 */
using FendaVia.Em2s.Runtime.Database;
using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using Lordetro.Em2s.Application.MessageArea;
using Npgsql;
using NpgsqlTypes;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

/// <summary>
/// Keeps the system notices in the table message_area_system_notification of the platform's
/// PostgreSQL database. Each parameter is stored with its type's name, so it is read back with the
/// type it was given with (its formatting in each language depends on it).
/// </summary>
internal sealed class PostgreSqlSystemMessageNotificationRepository : IMessageAreaSystemMessageNotificationRepository
{
    private readonly ConfigurationDatabase database;

    public PostgreSqlSystemMessageNotificationRepository(ConfigurationDatabase database)
    {
        this.database = database;
    }

    /// <summary>
    /// The notice gets a new id, whatever id it came with.
    /// </summary>
    public async Task<SystemMessageNotificationModel> CreateAsync(SystemMessageNotificationModel notificationModel, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(notificationModel, nameof(notificationModel));

        // The copy with the new id is both written and returned, so the caller learns the stored
        // id, while the record passed in keeps its own id.
        var created = notificationModel with { Id = Guid.NewGuid() };
        await WriteAsync("""
            INSERT INTO message_area_system_notification (id, definition_key, severity, end_date, parameters, hierarchy_node_id, attributes)
            VALUES (@id, @definitionKey, @severity, @endDate, @parameters, @hierarchyNodeId, @attributes)
            """, created, cancellationToken);

        return created;
    }

    public async Task UpdateAsync(SystemMessageNotificationModel notificationModel, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(notificationModel, nameof(notificationModel));

        // An id with no row updates nothing and raises no error.
        await WriteAsync("""
            UPDATE message_area_system_notification SET definition_key = @definitionKey, severity = @severity, end_date = @endDate,
                parameters = @parameters, hierarchy_node_id = @hierarchyNodeId, attributes = @attributes
            WHERE id = @id
            """, notificationModel, cancellationToken);
    }

    /// <summary>
    /// The notices that have not ended at the query's time.
    /// </summary>
    public async Task<IReadOnlyCollection<SystemMessageNotificationModel>> GetAsync(SystemMessageAreaNotificationQuery query, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(query, nameof(query));

        await using NpgsqlConnection connection = database.Open();
        await using NpgsqlCommand command = new("""
            SELECT id, definition_key, severity, end_date, parameters, hierarchy_node_id, attributes
            FROM message_area_system_notification WHERE end_date > @time
            """, connection);
        command.Parameters.AddWithValue("time", StoredValues.ToUtc(query.Time));

        // A null key list applies no filter, while an empty list matches no row, since ANY over an
        // empty array is false.
        if (query.DefinitionKeys is not null)
        {
            command.CommandText += " AND definition_key = ANY(@definitionKeys)";
            command.Parameters.AddWithValue("definitionKeys", query.DefinitionKeys);
        }

        // ORDER BY is appended only after the optional filter, because the filter must come before
        // it in the SQL.
        command.CommandText += " ORDER BY end_date, id";

        var notifications = new List<SystemMessageNotificationModel>();
        await using NpgsqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            // A NULL node id column comes back as null, the reverse of the DBNull that WriteAsync
            // writes.
            notifications.Add(new SystemMessageNotificationModel
            {
                Id = reader.GetGuid(0),
                DefinitionKey = reader.GetString(1),
                Severity = (NotificationSeverity)reader.GetInt32(2),
                EndDate = reader.GetDateTime(3),
                Parameters = StoredValues.DeserializeTypedParameters(reader.GetString(4)),
                HierarchyNodeId = reader.IsDBNull(5) ? null : reader.GetGuid(5),
                Attributes = JsonSerializer.Deserialize<Dictionary<string, string>>(reader.GetString(6))!,
            });
        }

        return notifications;
    }

    private async Task WriteAsync(string sql, SystemMessageNotificationModel notification, CancellationToken cancellationToken)
    {
        await using NpgsqlConnection connection = database.Open();
        await using NpgsqlCommand command = new(sql, connection);
        command.Parameters.AddWithValue("id", notification.Id);
        command.Parameters.AddWithValue("definitionKey", notification.DefinitionKey);
        // Severity is stored as its integer value and read back with the matching cast in
        // GetAsync.
        command.Parameters.AddWithValue("severity", (int)notification.Severity);
        // This is converted to UTC like the query time in GetAsync, so the end_date > @time
        // comparison uses the same kind of time on both sides.
        command.Parameters.AddWithValue("endDate", StoredValues.ToUtc(notification.EndDate));
        command.Parameters.AddWithValue("parameters", NpgsqlDbType.Jsonb, StoredValues.SerializeTypedParameters(notification.Parameters));
        // ADO.NET takes DBNull.Value, not null, for a NULL parameter value.
        command.Parameters.AddWithValue("hierarchyNodeId", notification.HierarchyNodeId is { } nodeId ? nodeId : DBNull.Value);
        // The attributes dictionary is written as a JSON object into a jsonb column, for example
        // {"k":"v"}, and read back as a string dictionary.
        command.Parameters.AddWithValue("attributes", NpgsqlDbType.Jsonb, JsonSerializer.Serialize(notification.Attributes));
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
