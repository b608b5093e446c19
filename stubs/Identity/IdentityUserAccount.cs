// Stands in for a user account of the identity server (the outside sign-in service).
using Lordetro.Em2s.Identity.HttpClients;

namespace Lordetro.Em2s.Identity;

public sealed record IdentityUserAccount
{
    public string UserName { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    /// <summary>
    /// The user's language in the identity server, e.g. "fr-FR".
    /// </summary>
    public string? Language { get; init; }

    public string FirstName { get; init; } = string.Empty;

    public string LastName { get; init; } = string.Empty;

    public string Email { get; init; } = string.Empty;

    public string Phone { get; init; } = string.Empty;

    public bool IsActive { get; init; } = true;

    public AuthenticationMethod AuthenticationMethod { get; init; }

    /// <summary>
    /// The applications the user is registered in, e.g. "em2s".
    /// </summary>
    public string[] Applications { get; init; } = [];

    /// <summary>
    /// The applications the user administers on the identity server.
    /// </summary>
    public string[] AdministeredApplications { get; init; } = [];
}
