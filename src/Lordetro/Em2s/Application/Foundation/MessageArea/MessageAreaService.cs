/*
 * Implements both the message area service and the notification publisher. It maps system
 * notification objects to stored models and back through the notification manager, and pushes
 * notices to connected hub clients. A created or updated system notice is translated once for each
 * culture group and sent to that group's hub group. User notices are sent untranslated to all
 * users.
 */
using Lordetro.Em2s.Application.MessageArea;
using Lordetro.Em2s.Application.Web.API.MessageArea;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;
internal class MessageAreaService : IMessageAreaService, IMessageAreaNotificationPublisher
{
    private readonly MessageAreaNotificationTranslator notificationTranslator;
    private readonly MessageAreaHubManager hubManager;
    private readonly MessageAreaNotificationManager notificationManager;
    private readonly HubCultureGroupManager hubCultureGroupManager;
    private readonly ITimeService timeService;

    public MessageAreaService(
        MessageAreaNotificationTranslator notificationTranslator,
        MessageAreaHubManager hubManager,
        MessageAreaNotificationManager notificationManager,
        HubCultureGroupManager hubCultureGroupManager,
        ITimeService timeService)
    {
        this.notificationTranslator = notificationTranslator;
        this.hubManager = hubManager;
        this.notificationManager = notificationManager;
        this.hubCultureGroupManager = hubCultureGroupManager;
        this.timeService = timeService;
    }

    public async Task<Guid> CreateNotificationAsync(SystemMessageAreaNotification notification, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(notification, nameof(notification));

        var notificationModel = new SystemMessageNotificationModel
        {
            // The repository gives the stored notice its id.
            Id = Guid.Empty,
            DefinitionKey = notification.Definition.Key,
            EndDate = notification.EndDate,
            Parameters = notification.Parameters,
            Severity = notification.Severity,
            HierarchyNodeId = notification.HierarchyNodeId,
            Attributes = notification.Attributes
        };

        // The model returned by the repository carries the assigned id, and it is this returned
        // model that gets broadcast.
        var newNotification = await notificationManager.CreateAsync(notificationModel, cancellationToken);

        // A notice is broadcast only if it has not yet expired. The comparison is inclusive, so an
        // end date equal to now is still sent. A notice whose end date has already passed is
        // stored but pushed to nobody.
        if (timeService.GetCurrentUtcTime() <= notificationModel.EndDate)
        {
            await NotifyCorrespondingCultureGroupsAsync(newNotification);
        }

        return newNotification.Id;
    }

    public async Task<IReadOnlyCollection<SystemMessageAreaNotification>> GetNotificationsAsync(SystemMessageAreaNotificationQuery query, CancellationToken cancellationToken = default)
    {
        var persistedNotifications = await notificationManager.GetNotificationsAsync(query, cancellationToken);
        var notifications = new List<SystemMessageAreaNotification>();
        foreach (var notification in persistedNotifications)
        {
            // Unlike translation, which falls back to the raw key, a missing definition here
            // throws and fails the whole read.
            var definition = notificationTranslator.GetDefinition(notification.DefinitionKey);
            if (definition is null)
            {
                throw new NotificationDefinitionNotFoundException("Message area notification definition not found for " + notification.DefinitionKey);
            }

            notifications.Add(SystemMessageAreaNotificationBuilder.Create(notification.Id, definition, notification.Severity, notification.EndDate)
                .WithParameters(notification.Parameters)
                .WithAttributes(notification.Attributes)
                .WithHierarchyNodeId(notification.HierarchyNodeId)
                .Build());
        }

        return notifications;
    }

    public async Task UpdateNotificationAsync(SystemMessageAreaNotification notification, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(notification, nameof(notification));
        // An update addresses an existing stored notice, so its id must be set.
        ValidationHelper.IsNotZero(notification.Id);

        var updatedNotificationModel = new SystemMessageNotificationModel()
        {
            Id = notification.Id,
            DefinitionKey = notification.Definition.Key,
            EndDate = notification.EndDate,
            Parameters = notification.Parameters,
            Severity = notification.Severity,
            HierarchyNodeId = notification.HierarchyNodeId,
            Attributes = notification.Attributes,
        };
        await notificationManager.UpdateAsync(updatedNotificationModel, cancellationToken);

        // Unlike create, an update is pushed whatever its end date, so clients also receive the
        // change when a notice is ended early.
        await NotifyCorrespondingCultureGroupsAsync(updatedNotificationModel);
    }


    public async Task NotifyAsync(UserMessageAreaNotification notification, CancellationToken cancellationToken = default)
    {
        // Broadcast to every user directly; nothing is stored here and the start date is kept.
        await hubManager.NotifyAllUsersAsync(MessageAreaNotification.Create(
            notification.Id,
            notification.Message,
            notification.Severity,
            notification.StartDate,
            notification.EndDate));
    }

    private async Task NotifyCorrespondingCultureGroupsAsync(SystemMessageNotificationModel notificationModel)
    {
        // Groups are notified one after another, each awaited before the next, with one
        // translation per culture group.
        foreach (var cultureGroup in hubCultureGroupManager.AllGroups)
        {
            var translatedNotification = notificationTranslator.Translate(notificationModel, cultureGroup.Culture);
            var hubGroup = hubCultureGroupManager.GetHubGroup(cultureGroup);
            await hubManager.NotifyClientAsync(hubGroup, translatedNotification);
        }
    }
}
