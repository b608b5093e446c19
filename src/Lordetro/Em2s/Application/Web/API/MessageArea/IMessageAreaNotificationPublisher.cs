namespace Lordetro.Em2s.Application.Web.API.MessageArea;

/// <summary>
/// Pushes a user-written notice live to every connection of the message area.
/// </summary>
public interface IMessageAreaNotificationPublisher
{
    Task NotifyAsync(UserMessageAreaNotification notification, CancellationToken cancellationToken = default);
}
