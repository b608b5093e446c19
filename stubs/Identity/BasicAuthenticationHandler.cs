// Stands in for the identity server's tokens: the caller signs in with HTTP Basic against IdentityUserStore.
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Lordetro.Em2s.Identity;

/// <summary>
/// A request with "Authorization: Basic base64(user:password)" of a known user is signed in as that
/// user (NameIdentifier and Name claims: the user name; one <see cref="IdentityClaimsExtensions.ApplicationAdministratorClaimType"/>
/// claim per application the user administers); one without the header stays anonymous.
/// </summary>
public sealed class BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IdentityUserStore users)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Basic";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string? header = Request.Headers.Authorization;

        if (header is null || !header.StartsWith(SchemeName + " ", StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        string credentials;

        try
        {
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header[(SchemeName.Length + 1)..].Trim()));
        }
        catch (FormatException)
        {
            return Task.FromResult(AuthenticateResult.Fail("The Basic credentials are not base64."));
        }

        var separator = credentials.IndexOf(':');
        var user = separator < 0 ? null : users.SignIn(credentials[..separator], credentials[(separator + 1)..]);

        if (user is null)
        {
            return Task.FromResult(AuthenticateResult.Fail("Unknown user name or wrong password."));
        }

        var identity = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, user.UserName), new Claim(ClaimTypes.Name, user.UserName),
            .. user.AdministeredApplications.Select(application => new Claim(IdentityClaimsExtensions.ApplicationAdministratorClaimType, application))], SchemeName);

        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}
