/*
 * Holds the category ids under which user settings are saved, one nested class per category.
 */
namespace Lordetro.Em2s.Application.Settings;

public static class UserSettingsCategories
{
    /// <summary>
    /// Holds <see cref="CultureUserSettings"/>.
    /// </summary>
    public static class CultureUserSettingsCategories
    {
        public const string Id = "culture";
    }
}
