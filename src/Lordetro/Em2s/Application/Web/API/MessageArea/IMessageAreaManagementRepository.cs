/*
 * Reads the stored user notices that match a query, such as those shown at a given time.
 */
namespace Lordetro.Em2s.Application.Web.API.MessageArea;

/// <summary>
/// The stored user-written notices.
/// </summary>
public interface IMessageAreaManagementRepository
{
    Task<IReadOnlyCollection<UserMessageAreaNotification>> GetAsync(UserMessageAreaNotificationQuery query, CancellationToken cancellationToken = default);
}
