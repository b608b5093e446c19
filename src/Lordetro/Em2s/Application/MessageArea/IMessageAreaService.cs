namespace Lordetro.Em2s.Application.MessageArea;

/// <summary>
/// Stores system notices and pushes them to the connected clients.
/// </summary>
public interface IMessageAreaService
{
    /// <summary>
    /// Stores the notice and returns its new id.
    /// </summary>
    Task<Guid> CreateNotificationAsync(SystemMessageAreaNotification notification, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<SystemMessageAreaNotification>> GetNotificationsAsync(SystemMessageAreaNotificationQuery query, CancellationToken cancellationToken = default);

    Task UpdateNotificationAsync(SystemMessageAreaNotification notification, CancellationToken cancellationToken = default);
}
