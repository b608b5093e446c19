using System.Text.Json;

namespace Lordetro.Em2s.Application.Settings;

/// <summary>
/// The saved settings of one category, read as the settings class of that category.
/// </summary>
public class UserSettings
{
    private readonly string json;

    public UserSettings(string json)
    {
        this.json = json;
    }

    public T? GetSettings<T>()
    {
        return JsonSerializer.Deserialize<T>(json);
    }
}
