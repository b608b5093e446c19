/*
 * Holds one system notice as an immutable record: its definition, severity, end date, message
 * parameters and an optional node and attributes, with a factory that fills the required members.
 */
using System.Collections.Immutable;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.MessageArea;

/// <summary>
/// A notice raised by the application, shown in the message area until EndDate. Its text is the
/// definition's message filled with Parameters in each reader's culture.
/// </summary>
public record SystemMessageAreaNotification
{
    public required Guid Id { get; init; }

    public required MessageAreaNotificationDefinition Definition { get; init; }

    public required NotificationSeverity Severity { get; init; }

    public required DateTime EndDate { get; init; }

    /// <summary>
    /// Empty by default; the Create factory always sets it from its argument.
    /// </summary>
    public IReadOnlyList<object> Parameters { get; init; } = [];

    /// <summary>
    /// Null unless set; the Create factory leaves it null.
    /// </summary>
    public Guid? HierarchyNodeId { get; init; }

    public IReadOnlyDictionary<string, string> Attributes { get; init; } = ImmutableDictionary<string, string>.Empty;

    /// <summary>
    /// Sets only the required members and the parameters, so HierarchyNodeId stays null and
    /// Attributes stays empty; use the builder or a with-expression to set them. The id comes from
    /// the caller and is not generated here.
    /// </summary>
    public static SystemMessageAreaNotification Create(Guid id,
                                                       MessageAreaNotificationDefinition definition,
                                                       NotificationSeverity severity,
                                                       DateTime endDate,
                                                       object[] parameters)
    {
        ValidationHelper.IsNotNull(definition, nameof(definition));

        return new SystemMessageAreaNotification
               {
                   Id = id,
                   Definition = definition,
                   Severity = severity,
                   EndDate = endDate,
                   Parameters = parameters
               };
    }
}
