/*
 * Reads active user notices from PostgreSQL with one query per call, on a connection opened from
 * the configuration database and disposed afterwards; each row maps to a notice, with the stored
 * integer cast back to the severity enum.
 */
using FendaVia.Em2s.Runtime.Database;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using Lordetro.Em2s.Application.MessageArea;
using Lordetro.Em2s.Application.Web.API.MessageArea;
using Npgsql;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

/// <summary>
/// Reads the user-written notices from the table message_area_user_notification of the platform's
/// PostgreSQL database.
/// </summary>
internal sealed class PostgreSqlMessageAreaManagementRepository : IMessageAreaManagementRepository
{
    private readonly ConfigurationDatabase database;

    public PostgreSqlMessageAreaManagementRepository(ConfigurationDatabase database)
    {
        this.database = database;
    }

    /// <summary>
    /// The notices shown at the query's time: started, and not yet ended.
    /// </summary>
    public async Task<IReadOnlyCollection<UserMessageAreaNotification>> GetAsync(UserMessageAreaNotificationQuery query, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(query, nameof(query));

        await using NpgsqlConnection connection = database.Open();
        await using NpgsqlCommand command = new("""
            SELECT id, message, severity, start_date, end_date FROM message_area_user_notification
            WHERE start_date <= @time AND end_date > @time ORDER BY start_date, id
            """, connection);
        // The query time is converted to UTC before the comparison; start is inclusive and end
        // exclusive, so a notice ending at 12:00 is no longer shown at 12:00.
        command.Parameters.AddWithValue("time", StoredValues.ToUtc(query.Time));

        var notifications = new List<UserMessageAreaNotification>();
        await using NpgsqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            // Severity is cast straight from the stored integer, so the table's numbers must match
            // the enum's values.
            notifications.Add(new UserMessageAreaNotification
            {
                Id = reader.GetGuid(0),
                Message = reader.GetString(1),
                Severity = (NotificationSeverity)reader.GetInt32(2),
                StartDate = reader.GetDateTime(3),
                EndDate = reader.GetDateTime(4),
            });
        }

        return notifications;
    }
}
