namespace Lordetro.Em2s.Application.MessageArea;

/// <summary>
/// Selects the system notices active at Time, optionally only those of some definitions.
/// </summary>
public class SystemMessageAreaNotificationQuery
{
    /// <summary>
    /// Definition keys to keep; null keeps every definition.
    /// </summary>
    public string[]? DefinitionKeys { get; init; }

    public DateTime Time { get; init; }
}
