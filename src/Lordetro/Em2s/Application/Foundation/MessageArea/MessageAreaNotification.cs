/*
 * Immutable notification record for the message area, holding an id, severity, message text, a
 * required end date and an optional start date; the two Create overloads differ only in whether
 * StartDate is set.
 */
namespace Lordetro.Em2s.Application.Foundation.MessageArea;

using Lordetro.Em2s.Application.MessageArea;

public record MessageAreaNotification
{
    public required Guid Id { get; init; }

    /// <summary>
    /// Stays null when the record is built through the four-argument Create.
    /// </summary>
    public DateTime? StartDate { get; init; }

    public required DateTime EndDate { get; init; }

    public required NotificationSeverity Severity { get; init; }

    /// <summary>
    /// Defaults to an empty string, so an initializer that omits it never leaves it null.
    /// </summary>
    public string Message { get; init; } = string.Empty;

    public static MessageAreaNotification Create(
        Guid id,
        string message,
        NotificationSeverity severity,
        DateTime endDate)
    {
        return new MessageAreaNotification
               {
                   Id = id,
                   Message = message,
                   Severity = severity,
                   EndDate = endDate
               };
    }

    public static MessageAreaNotification Create(
        Guid id,
        string message,
        NotificationSeverity severity,
        DateTime startDate,
        DateTime endDate)
    {
        return new MessageAreaNotification
               {
                   Id = id,
                   Message = message,
                   Severity = severity,
                   StartDate = startDate,
                   EndDate = endDate
               };
    }
}
