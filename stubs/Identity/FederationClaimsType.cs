// Stands in for the identity server's claim types of federated sign-in.
namespace Lordetro.Em2s.Identity.Common;

public enum FederationClaimsType
{
    /// <summary>
    /// Carried, under this name, by users signed in through an outside provider.
    /// </summary>
    ExternalUser,
}
