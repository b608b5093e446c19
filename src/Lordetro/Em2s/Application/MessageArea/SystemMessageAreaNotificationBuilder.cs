/*
 * Wraps one notice and, on each With call, replaces it with a copy that differs in one member, so
 * a chain of calls ends in Build returning the last copy. Create either starts a new notice with
 * no parameters or wraps an existing one, which stays unchanged.
 */
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.MessageArea;

/// <summary>
/// Builds a notice from scratch or from an existing one. The notice is immutable, so each step
/// replaces it with a changed copy.
/// </summary>
public class SystemMessageAreaNotificationBuilder
{
    private SystemMessageAreaNotification notification;

    private SystemMessageAreaNotificationBuilder(SystemMessageAreaNotification notification)
    {
        this.notification = notification;
    }

    public static SystemMessageAreaNotificationBuilder Create(Guid id,
                                                              MessageAreaNotificationDefinition definition,
                                                              NotificationSeverity severity,
                                                              DateTime endDate)
    {
        // The notice's own Create checks the definition, and the parameter list starts empty.
        return new SystemMessageAreaNotificationBuilder(SystemMessageAreaNotification.Create(id, definition, severity, endDate, []));
    }

    public static SystemMessageAreaNotificationBuilder Create(SystemMessageAreaNotification notification)
    {
        ValidationHelper.IsNotNull(notification, nameof(notification));

        return new SystemMessageAreaNotificationBuilder(notification);
    }

    public SystemMessageAreaNotificationBuilder WithEndDate(DateTime endDate)
    {
        // The with-expression copies the notice with one member changed, so a notice passed to
        // Create and any earlier Build result keep their values.
        notification = notification with { EndDate = endDate };
        return this;
    }

    public SystemMessageAreaNotificationBuilder WithParameters(IReadOnlyList<object> parameters)
    {
        notification = notification with { Parameters = parameters };
        return this;
    }

    public SystemMessageAreaNotificationBuilder WithAttributes(IReadOnlyDictionary<string, string> attributes)
    {
        notification = notification with { Attributes = attributes };
        return this;
    }

    public SystemMessageAreaNotificationBuilder WithHierarchyNodeId(Guid? hierarchyNodeId)
    {
        notification = notification with { HierarchyNodeId = hierarchyNodeId };
        return this;
    }

    /// <summary>
    /// Returns the current copy; later With calls replace the field rather than change this copy,
    /// so this result stays as it is.
    /// </summary>
    public SystemMessageAreaNotification Build()
    {
        return notification;
    }
}
