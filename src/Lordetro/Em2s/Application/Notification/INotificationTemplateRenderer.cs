using Lordetro.Em2s.Application.Notification.Template;

namespace Lordetro.Em2s.Application.Notification;

/// <summary>
/// Fills a notification template with view data.
/// </summary>
public interface INotificationTemplateRenderer
{
    /// <summary>
    /// Renders the template that best matches the descriptor.
    /// </summary>
    Task<NotificationRender> RenderAsync(object viewData, NotificationTemplateDescriptorContext templateDescriptor, CancellationToken cancellationToken = default);

    Task<NotificationRender> RenderAsync(object viewData, NotificationTemplate template, CancellationToken cancellationToken = default);
}
