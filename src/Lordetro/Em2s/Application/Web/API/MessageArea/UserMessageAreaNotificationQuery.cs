namespace Lordetro.Em2s.Application.Web.API.MessageArea;

/// <summary>
/// Selects the user notices shown at Time.
/// </summary>
public class UserMessageAreaNotificationQuery
{
    public DateTime Time { get; init; }
}
