/*
 * Stores each user's settings as JSON, one row per user id and category id, and opens a fresh
 * connection from ConfigurationDatabase on each call. Reading returns the raw JSON wrapped in
 * UserSettings, which deserializes it later. Saving serializes the object and upserts it, so a
 * second save replaces the first.
 */
using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using Npgsql;
using NpgsqlTypes;

namespace Lordetro.Em2s.Application.Settings;

/// <summary>
/// Keeps the settings in the table user_settings of the platform's PostgreSQL database, as JSON.
/// </summary>
internal sealed class PostgreSqlUserSettingsService : IUserSettingsService
{
    private readonly ConfigurationDatabase database;

    public PostgreSqlUserSettingsService(ConfigurationDatabase database)
    {
        this.database = database;
    }

    public UserSettings? GetUserSettings(string userId, string categoryId)
    {
        using NpgsqlConnection connection = database.Open();
        using NpgsqlCommand command = new("SELECT settings FROM user_settings WHERE user_id = @userId AND category_id = @categoryId", connection);
        command.Parameters.AddWithValue("userId", userId);
        command.Parameters.AddWithValue("categoryId", categoryId);

        // ExecuteScalar gives null when no row matches and DBNull for a NULL column. Neither is a
        // string, so both cases return null.
        return command.ExecuteScalar() is string json ? new UserSettings(json) : null;
    }

    public void SaveUserSettings(string userId, string categoryId, object settings)
    {
        // A blank id or a null object is refused before any connection is opened.
        ValidationHelper.IsNotNullOrWhiteSpace(userId, nameof(userId));
        ValidationHelper.IsNotNullOrWhiteSpace(categoryId, nameof(categoryId));
        ValidationHelper.IsNotNull(settings, nameof(settings));

        using NpgsqlConnection connection = database.Open();
        using NpgsqlCommand command = new("""
            INSERT INTO user_settings (user_id, category_id, settings) VALUES (@userId, @categoryId, @settings)
            ON CONFLICT (user_id, category_id) DO UPDATE SET settings = excluded.settings
            """, connection);
        command.Parameters.AddWithValue("userId", userId);
        command.Parameters.AddWithValue("categoryId", categoryId);
        // The object is serialized by its runtime type, so its own properties are written; for
        // example, CultureUserSettings with LanguageCode "fr-FR" becomes {"LanguageCode":"fr-FR"}.
        command.Parameters.AddWithValue("settings", NpgsqlDbType.Jsonb, JsonSerializer.Serialize(settings, settings.GetType()));
        command.ExecuteNonQuery();
    }
}
