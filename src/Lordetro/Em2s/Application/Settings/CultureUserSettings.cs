namespace Lordetro.Em2s.Application.Settings;

public class CultureUserSettings
{
    /// <summary>
    /// A culture name such as "fr-FR"; null leaves the user in the invariant culture.
    /// </summary>
    public string? LanguageCode { get; init; }
}
