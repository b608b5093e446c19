namespace Lordetro.Em2s.Application.Foundation.MessageArea;

/// <summary>
/// Client used by server side to send messages to users.
/// </summary>
public interface IMessageAreaClient
{
    /// <summary>
    /// Send one message to users.
    /// </summary>
    Task ReceiveNotification(MessageAreaNotification notification);

    /// <summary>
    /// Send some messages to users.
    /// </summary>
    /// <param name="notifications">The list of notifications.</param>
    /// <returns>Task.</returns>
    Task ReceiveActiveNotifications(IEnumerable<MessageAreaNotification> notifications);
}
