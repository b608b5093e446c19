using Lordetro.Em2s.Application.MessageArea;

namespace Lordetro.Em2s.Application.Web.API.MessageArea;

/// <summary>
/// A notice written by a user: its text is final, so it is shown as it is in every language,
/// from StartDate until EndDate.
/// </summary>
public record UserMessageAreaNotification
{
    public required Guid Id { get; init; }

    public required string Message { get; init; }

    public required NotificationSeverity Severity { get; init; }

    public required DateTime StartDate { get; init; }

    public required DateTime EndDate { get; init; }
}
