/*
 * Reads, creates and updates system message notifications, and gathers the notices that are active
 * at the current time for display. Every repository call runs through RunUnderServiceScopeAsync,
 * so the manager holds no repository itself. The translator turns a stored system notice into a
 * display notice for one culture. It finds the registered definition whose key matches the notice,
 * fills that definition's message template with the notice's formatted parameters, and falls back
 * to the raw key when no definition exists.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Threading;
using Lordetro.Em2s.Application.MessageArea;
using Lordetro.Em2s.Application.Web.API.MessageArea;
using Lordetro.Em2s.Application.Web.API.Settings;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

public class MessageAreaNotificationManager
{
    private readonly IRootServiceProvider rootServiceProvider;
    private readonly MessageAreaNotificationTranslator notificationTranslator;
    private readonly ITimeService timeService;

    public MessageAreaNotificationManager(
        IRootServiceProvider rootServiceProvider,
        MessageAreaNotificationTranslator notificationTranslator,
        ITimeService timeService)
    {
        this.rootServiceProvider = rootServiceProvider;
        this.notificationTranslator = notificationTranslator;
        this.timeService = timeService;
    }

    public async Task<IReadOnlyCollection<SystemMessageNotificationModel>> GetNotificationsAsync(
        SystemMessageAreaNotificationQuery query,
        CancellationToken cancellationToken = default)
    {
        return await rootServiceProvider.RunUnderServiceScopeAsync<IMessageAreaSystemMessageNotificationRepository, IReadOnlyCollection<SystemMessageNotificationModel>>((IMessageAreaSystemMessageNotificationRepository systemMessageRepository) =>
        {
            return systemMessageRepository.GetAsync(query, cancellationToken);
        });
    }

    public async Task<IReadOnlyCollection<MessageAreaNotification>> GetActiveNotifications(CultureInfo culture, CancellationToken cancellationToken = default)
    {
        return await rootServiceProvider.RunUnderServiceScopeAsync(async (IMessageAreaSystemMessageNotificationRepository systemMessageRepository, IMessageAreaManagementRepository userMessageRepository) =>
        {
            // The time is read once so that the system query and the user query are filtered
            // against the same instant.
            var time = timeService.GetCurrentUtcTime();
            var systemNotifications = await systemMessageRepository.GetAsync(new SystemMessageAreaNotificationQuery { Time = time }, cancellationToken);
            // System notices are translated into the caller's culture here, before they are merged
            // with the user notices.
            var activeSystemMessageNotifications = notificationTranslator.Translate(systemNotifications, culture);
            var userNotifications = await userMessageRepository.GetAsync(new UserMessageAreaNotificationQuery { Time = time }, cancellationToken);
            // User notices come first, followed by the translated system ones. User messages are
            // used as stored, without translation, and keep their start date.
            return userNotifications.Select(n => MessageAreaNotification.Create(n.Id, n.Message, n.Severity, n.StartDate, n.EndDate))
                .Concat(activeSystemMessageNotifications)
                .ToList();
        });
    }

    public async Task<SystemMessageNotificationModel> CreateAsync(SystemMessageNotificationModel notification, CancellationToken cancellationToken = default)
    {
        return await rootServiceProvider.RunUnderServiceScopeAsync((IMessageAreaSystemMessageNotificationRepository systemMessageRepository) =>
        {
            return systemMessageRepository.CreateAsync(notification, cancellationToken);
        });
    }

    public async Task UpdateAsync(SystemMessageNotificationModel notification, CancellationToken cancellationToken = default)
    {
        await rootServiceProvider.RunUnderServiceScopeAsync((IMessageAreaSystemMessageNotificationRepository systemMessageRepository) =>
        {
            return systemMessageRepository.UpdateAsync(notification, cancellationToken);
        });
    }

}

public class MessageAreaNotificationTranslator
{
    private readonly ILogger<MessageAreaNotificationTranslator> logger;
    private readonly IEnumerable<MessageAreaNotificationDefinition> definitionRegistrations;
    private readonly WebApplicationTimeService webApplicationTimeService;

    public MessageAreaNotificationTranslator(
        ILogger<MessageAreaNotificationTranslator> logger,
        IEnumerable<MessageAreaNotificationDefinition> definitionRegistrations,
        WebApplicationTimeService webApplicationTimeService
        )
    {
        this.logger = logger;
        this.definitionRegistrations = definitionRegistrations;
        this.webApplicationTimeService = webApplicationTimeService;
    }

    public MessageAreaNotification Translate(SystemMessageNotificationModel notification, CultureInfo culture)
    {
        // Rejects a null notice before the definition lookup reads its key.
        ValidationHelper.IsNotNull(notification, nameof(notification));

        var message = TranslateMessage(notification, culture);

        // No start date is passed for system notices; only the end date bounds them.
        return MessageAreaNotification.Create(
            notification.Id,
            message,
            notification.Severity,
            notification.EndDate
            );
    }

    public IReadOnlyCollection<MessageAreaNotification> Translate(IReadOnlyCollection<SystemMessageNotificationModel> notifications, CultureInfo culture)
    {
        ValidationHelper.IsNotNull(notifications, nameof(notifications));

        // Each notice is translated independently with the same culture, and the results are
        // copied into a new list.
        return notifications.Select(n => Translate(n, culture)).ToList();
    }

    public MessageAreaNotificationDefinition GetDefinition(string definitionKey)
    {
        // Keys match without regard to case, so a notice key "Maintenance" finds a definition
        // keyed "maintenance". When several definitions share a key, the first registered one
        // wins, and the result is null when none match.
        return definitionRegistrations.FirstOrDefault(x =>
                x.Key.Equals(definitionKey, StringComparison.OrdinalIgnoreCase));
    }

    private string TranslateMessage(SystemMessageNotificationModel notification, CultureInfo culture)
    {
        var definition = GetDefinition(notification.DefinitionKey);

        // The key itself is the fallback message, so a notice whose definition is missing still
        // displays some text.
        string translatedMessage = notification.DefinitionKey;
        if (definition is not null)
        {
            // Parameters are formatted for the culture, using the web application time service,
            // before they are inserted into that culture's message template.
            var formattedParameters = ParametersFormatting.FormatParameters(notification.Parameters, webApplicationTimeService, culture);
            var messageString = definition.Message.GetValue(culture);
            translatedMessage = ParametersFormatting.SafeFormat(messageString, formattedParameters);
        }
        else
        {
            logger.LogWarning("Message area notification definition not found for {DefinitionKey}",
                notification.DefinitionKey);
        }
        return translatedMessage;
    }
}
