// Stands in for the identity server API client's enum of the ways a user signs in.
namespace Lordetro.Em2s.Identity.HttpClients;

public enum AuthenticationMethod
{
    /// <summary>
    /// A password kept by the identity server.
    /// </summary>
    Default,

    AD,

    FederatedIdentityProvider,

    ExternalProvider,
}
