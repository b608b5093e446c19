using Lordetro.Em2s.Application.MessageArea;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

/// <summary>
/// The persistent data access layer for <see cref="SystemMessageNotificationModel"/>.
/// </summary>
public interface IMessageAreaSystemMessageNotificationRepository
{
    /// <summary>
    /// Create a message notification in the database.
    /// </summary>
    Task<SystemMessageNotificationModel> CreateAsync(SystemMessageNotificationModel notificationModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieve information of <see cref="SystemMessageNotificationModel"/> corresponding to <see cref="SystemMessageAreaNotificationQuery"/>.
    /// </summary>
    Task<IReadOnlyCollection<SystemMessageNotificationModel>> GetAsync(SystemMessageAreaNotificationQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update a notification in the database.
    /// </summary>
    Task UpdateAsync(SystemMessageNotificationModel notificationModel, CancellationToken cancellationToken = default);
}
