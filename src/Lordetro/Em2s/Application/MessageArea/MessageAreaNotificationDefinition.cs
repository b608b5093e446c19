using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.MessageArea;

/// <summary>
/// The message template of a kind of system notice. Notices store only its Key; definitions are
/// registered in DI as singletons and looked up by key to translate them.
/// </summary>
public class MessageAreaNotificationDefinition
{
    private MessageAreaNotificationDefinition(string key, LocalizableString message)
    {
        Key = key;
        Message = message;
    }

    public string Key { get; }

    /// <summary>
    /// A format string whose placeholders take the notice's parameters.
    /// </summary>
    public LocalizableString Message { get; }

    public static MessageAreaNotificationDefinition Create(string key, LocalizableString message)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(key, nameof(key));
        ValidationHelper.IsNotNull(message, nameof(message));

        return new MessageAreaNotificationDefinition(key, message);
    }
}
