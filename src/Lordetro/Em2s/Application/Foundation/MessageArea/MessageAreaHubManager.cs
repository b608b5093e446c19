/*
 * Pushes message-area notifications to a client proxy, either a given one or every connection at
 * once regardless of culture group.
 */
using System;
using Microsoft.AspNetCore.SignalR;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

internal class MessageAreaHubManager
{
	private readonly IHubContext<MessageAreaHub, IMessageAreaClient> hubContext;

	public MessageAreaHubManager(IHubContext<MessageAreaHub, IMessageAreaClient> hubContext) =>
		this.hubContext = hubContext;

	public async Task NotifyAllUsersAsync(MessageAreaNotification notification) =>
		await NotifyClientAsync(hubContext.Clients.All, notification);

	public async Task NotifyClientAsync(IMessageAreaClient client, MessageAreaNotification notification)
	{
		client.IsNotNull(nameof(client));
		notification.IsNotNull(nameof(notification));

		// Notifications whose message is null or empty are dropped silently, so callers get no
		// error for them.
		if (!string.IsNullOrEmpty(notification.Message))
		{
			await client.ReceiveNotification(notification);
		}
	}
}
