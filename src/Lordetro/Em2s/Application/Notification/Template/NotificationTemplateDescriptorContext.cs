using Lordetro.Em2s.Application.Web.API;

namespace Lordetro.Em2s.Application.Notification.Template;

/// <summary>
/// Describes the notification to render, to find its template.
/// </summary>
public class NotificationTemplateDescriptorContext : TemplateDescriptorContextBase
{
}
