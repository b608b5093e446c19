// Stands in for the identity server API client's request and response models.
namespace Lordetro.Em2s.Identity.HttpClients;

public class UserResponseModel
{
    public string UserName { get; set; } = string.Empty;

    public string FirstName { get; set; } = string.Empty;

    public string LastName { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Phone { get; set; } = string.Empty;

    public string Language { get; set; } = string.Empty;

    public bool IsActive { get; set; }

    /// <summary>
    /// Whether the identity server keeps the user's password itself.
    /// </summary>
    public bool IsLocal { get; set; }

    public AuthenticationMethod AuthenticationMethod { get; set; }

    public ICollection<string>? Applications { get; set; }

    public ICollection<string> Roles { get; set; } = new List<string>();

    public ICollection<string> AdministeredApplications { get; set; } = new List<string>();

    /// <summary>
    /// Application names are compared ignoring case.
    /// </summary>
    public bool IsApplicationAdministrator(string applicationName)
    {
        return AdministeredApplications.Contains(applicationName, StringComparer.OrdinalIgnoreCase);
    }
}

public class UserWithFilteredClaimsModel : UserResponseModel
{
    /// <summary>
    /// The claims the user signs in with that concern the application asked for.
    /// </summary>
    public ICollection<UserClaimModel>? UserClaims { get; set; }

    public string? FederatedProvider { get; set; }
}

public class UserClaimModel
{
    public string Type { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}

/// <summary>
/// The body of a user's creation or update.
/// </summary>
public class UserRequestModel
{
    public string UserName { get; set; } = string.Empty;

    public string FirstName { get; set; } = string.Empty;

    public string LastName { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Phone { get; set; } = string.Empty;

    public string Language { get; set; } = string.Empty;

    public bool IsActive { get; set; }

    public AuthenticationMethod AuthenticationMethod { get; set; }

    public ICollection<string> Applications { get; set; } = new List<string>();
}

public class PasswordResetModel
{
    public string UserName { get; set; } = string.Empty;

    public string NewPassword { get; set; } = string.Empty;
}

public class PasswordChangeModel
{
    public string OldPassword { get; set; } = string.Empty;

    public string NewPassword { get; set; } = string.Empty;
}

public class AppUserApplicationModel
{
    public string Application { get; set; } = string.Empty;

    public string UserName { get; set; } = string.Empty;
}

public class OverviewInfo
{
    public int NbFederatedIdentityProviders { get; set; }

    public int NbLdapServers { get; set; }
}
