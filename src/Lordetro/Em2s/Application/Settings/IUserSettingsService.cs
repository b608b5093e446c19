namespace Lordetro.Em2s.Application.Settings;

/// <summary>
/// Each user's settings, one document per category (see <see cref="UserSettingsCategories"/>).
/// </summary>
public interface IUserSettingsService
{
    /// <summary>
    /// Null when the user has saved nothing in the category.
    /// </summary>
    UserSettings? GetUserSettings(string userId, string categoryId);

    /// <summary>
    /// Replaces whatever the user had saved in the category.
    /// </summary>
    void SaveUserSettings(string userId, string categoryId, object settings);
}
