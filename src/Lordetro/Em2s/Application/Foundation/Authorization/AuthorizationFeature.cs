namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
/// Features of authorization services.
/// </summary>
public enum AuthorizationFeature
{
    /// <summary>
    /// Used attached roles from ClaimsPrincipal even if it's not existing in the claim html request.
    /// </summary>
    AllowAccessToUnregisteredUsers
}
