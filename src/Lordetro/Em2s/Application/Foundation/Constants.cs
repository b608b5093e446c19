namespace Lordetro.Em2s.Application.Foundation;

/// <summary>
///     Constants of the Foundation module.
/// </summary>
public static class Constants
{
    /// <summary>
    ///     The core module's name.
    /// </summary>
    public const string Core = nameof(Core);
}
