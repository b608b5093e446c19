/*
 * On each new connection, signed-in users are put into their culture group and the caller is
 * immediately sent the notifications active for that culture; anonymous connections get neither.
 */
using System.Globalization;
using Microsoft.AspNetCore.SignalR;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

public class MessageAreaHub : Hub<IMessageAreaClient>
{
	private readonly MessageAreaNotificationManager notificationManager;
	private readonly HubCultureGroupManager hubCultureGroupManager;

	public MessageAreaHub(MessageAreaNotificationManager notificationManager,
		HubCultureGroupManager hubCultureGroupManager)
	{
		this.notificationManager = notificationManager;
		this.hubCultureGroupManager = hubCultureGroupManager;
	}

	public override async Task OnConnectedAsync()
	{
		string connectionId = this.Context.ConnectionId;
		string? userId = this.Context.UserIdentifier;

		await OnConnectedAsync(connectionId, userId);
		await base.OnConnectedAsync();
	}

	protected async Task OnConnectedAsync(string connectionId, string? userId)
	{
		// The user is not logged in, so he doesn't have access to the message area
		if (userId == null)
		{
			// Only a null identifier stops here; an empty string still goes on to the group
			// manager.
			return;
		}

		// Joining the group comes first because it returns the culture that selects the
		// notifications sent below.
		CultureInfo cultureInfo = await hubCultureGroupManager.AddUserToHubCultureGroupAsync(userId, connectionId);

		IReadOnlyCollection<MessageAreaNotification> notifications =
			await notificationManager.GetActiveNotifications(cultureInfo);

		await Clients.Caller.ReceiveActiveNotifications(notifications);
	}
}
