/*
 * Puts each signed-in connection into a SignalR group named after the user's stored language code,
 * or into a default group with the invariant culture. Each group it uses is recorded, so AllGroups
 * can list them and GetHubGroup can address one.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.AspNetCore.SignalR;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Settings;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

public class HubCultureGroupManager
{
	private static readonly CultureGroup DefaultGroup = new(GetGroupName("default"), CultureInfo.InvariantCulture);
	private readonly ConcurrentDictionary<string, CultureGroup> cultureGroups = new();

	private readonly IHubContext<MessageAreaHub, IMessageAreaClient> hubContext;
	private readonly IRootServiceProvider serviceProvider;

	public HubCultureGroupManager(IHubContext<MessageAreaHub, IMessageAreaClient> hubContext,
		IRootServiceProvider serviceProvider)
	{
		this.hubContext = hubContext;
		this.serviceProvider = serviceProvider;
	}

	public IReadOnlyCollection<CultureGroup> AllGroups => cultureGroups.Values.AsReadOnlyCollection();

	/// <summary>
	///     Add current user connection in its culture group
	/// </summary>
	/// <param name="userId"></param>
	/// <param name="connectionId"></param>
	/// <returns>Culture of the connection</returns>
	public async Task<CultureInfo> AddUserToHubCultureGroupAsync(string userId, string connectionId)
	{
		userId.IsNotNullOrWhiteSpace();
		connectionId.IsNotNullOrWhiteSpace();

		string? userLanguageCode = GetUserLanguageCode(userId);

		CultureGroup group = DefaultGroup;
		if (userLanguageCode != null)
		{
			group = new CultureGroup(GetGroupName(userLanguageCode),
				new CultureInfo(userLanguageCode));
		}

		// TryAdd keeps the first group stored under a name, and later connections with the same
		// code leave it unchanged, but each connection is still added to the SignalR group by name
		// below. Example: code "fr" gives "culture_group_fr" with culture fr, and no code gives
		// "culture_group_default" with the invariant culture.
		cultureGroups.TryAdd(group.Name, group);

		await hubContext.Groups.AddToGroupAsync(connectionId, group.Name);

		return group.Culture;
	}

	public IMessageAreaClient GetHubGroup(CultureGroup group) => hubContext.Clients.Group(group.Name);

	private static string GetGroupName(string languageCode) => $"culture_group_{languageCode}";

	private string? GetUserLanguageCode(string userId)
	{
		// A new service scope is created for each lookup. Null comes back when the user has no
		// settings, no culture settings or no language code.
		return serviceProvider.RunUnderServiceScope<IUserSettingsService, string?>(
			(IUserSettingsService userSettingsService) =>
			{
				UserSettings? userSettings = userSettingsService.GetUserSettings(userId,
					UserSettingsCategories.CultureUserSettingsCategories.Id);

				return userSettings
					?.GetSettings<CultureUserSettings>()
					?.LanguageCode;
			});
	}
}
