namespace Lordetro.Em2s.Application.Foundation.MessageArea;

/// <summary>
/// Exception produced when a notification is being defined
/// from a key that is not defined in notification templates
/// </summary>
public class NotificationDefinitionNotFoundException : Exception
{
    public NotificationDefinitionNotFoundException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Uses the base Exception default message; the other constructors let the caller supply the
    /// text.
    /// </summary>
    public NotificationDefinitionNotFoundException()
    {
    }

    public NotificationDefinitionNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
