namespace Lordetro.Em2s.Application.Foundation.MessageArea;

using System.Collections.Immutable;

using Lordetro.Em2s.Application.MessageArea;

/// <summary>
/// Represents an element in the <see cref="MessageAreaNotificationManager"/>
/// </summary>
public record SystemMessageNotificationModel
{
    public required Guid Id { get; init; }

    /// <summary>
    /// Not required, unlike EndDate on MessageAreaNotification, so it is default(DateTime) when
    /// omitted.
    /// </summary>
    public DateTime EndDate { get; init; }

    public required NotificationSeverity Severity { get; init; }

    /// <summary>
    /// The key in the table of notification templates
    /// <remarks>It is used to find the notification title <br/>and to fill the message template</remarks>
    /// </summary>
    public string DefinitionKey { get; init; } = string.Empty;

    /// <summary>
    /// Optional parameters to fill the message
    /// </summary>
    public IReadOnlyList<object> Parameters { get; init; } = Array.Empty<object>();

    /// <summary>
    /// The id of the hierarchy node the notification applies to
    /// </summary>
    public Guid? HierarchyNodeId { get; init; }

    /// <summary>
    /// Defaults to a shared empty immutable dictionary, so Attributes is not null unless assigned;
    /// an initializer may still pass a mutable dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, string> Attributes { get; init; } =
        ImmutableDictionary<string, string>.Empty;
}
