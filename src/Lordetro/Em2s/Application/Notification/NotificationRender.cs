namespace Lordetro.Em2s.Application.Notification;

/// <summary>
/// A rendered notification, ready to send.
/// </summary>
public class NotificationRender
{
    public string Title { get; set; } = string.Empty;

    public string Content { get; set; } = string.Empty;

    public string? ContentType { get; set; }
}
