// Stands in for the identity server client's reading of the claims it issues.
using System.Security.Claims;
using Lordetro.Em2s.Identity.Common;

namespace Lordetro.Em2s.Identity;

public static class IdentityClaimsExtensions
{
    /// <summary>
    /// The claim naming an application the user administers.
    /// </summary>
    public const string ApplicationAdministratorClaimType = "application_administrator";

    public static bool IsExternalUser(this ClaimsPrincipal user)
    {
        return user.HasClaim(claim => claim.Type == FederationClaimsType.ExternalUser.ToString("G"));
    }

    /// <summary>
    /// Application names are compared ignoring case.
    /// </summary>
    public static bool IsApplicationAdministrator(this ClaimsPrincipal user, string applicationName)
    {
        return user.HasClaim(claim => claim.Type == ApplicationAdministratorClaimType
                                      && string.Equals(claim.Value, applicationName, StringComparison.OrdinalIgnoreCase));
    }
}
