namespace Lordetro.Em2s.Application.Notification.Template;

public interface INotificationTemplateProvider
{
    /// <summary>
    /// The template that best matches the descriptor, or null when none does.
    /// </summary>
    Task<NotificationTemplate?> GetNotificationTemplateAsync(NotificationTemplateDescriptorContext context, CancellationToken cancellationToken = default);
}
