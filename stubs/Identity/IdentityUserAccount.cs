// Stands in for a user account of the identity server (the outside sign-in service).
namespace Lordetro.Em2s.Identity;

public sealed class IdentityUserAccount
{
    public string UserName { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    /// <summary>
    /// The user's language in the identity server, e.g. "fr-FR".
    /// </summary>
    public string? Language { get; init; }
}
