namespace Lordetro.Em2s.Application.Notification.Template;

public class NotificationTemplateOptions
{
    public const string Key = "Notification";

    /// <summary>
    /// The folder of the template files; a relative path starts from the program's content root.
    /// </summary>
    public string TemplateFolder { get; set; } = "NotificationTemplates";
}
