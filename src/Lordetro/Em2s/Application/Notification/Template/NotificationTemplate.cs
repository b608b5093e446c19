namespace Lordetro.Em2s.Application.Notification.Template;

/// <summary>
/// A notification template as a YAML file gives it (keys title, content, contentType,
/// attributes); title and content are mustache templates.
/// </summary>
public class NotificationTemplate
{
    public string? Title { get; set; }

    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// The media type of the rendered content, e.g. "text/plain" or "text/html".
    /// </summary>
    public string? ContentType { get; set; }

    /// <summary>
    /// What the template is for; a descriptor's attributes are matched against them.
    /// </summary>
    public Dictionary<string, string> Attributes { get; set; } = new();
}
