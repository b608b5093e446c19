using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Identity.HttpClients;

namespace Lordetro.Em2s.Application.UserManagement;

public class User
{
    public string UserName { get; set; } = string.Empty;

    public string FirstName { get; set; } = string.Empty;

    public string LastName { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Phone { get; set; } = string.Empty;

    public string Language { get; set; } = string.Empty;

    public bool IsActive { get; set; }

    /// <summary>
    /// Whether the user is the current user.
    /// </summary>
    public bool IsCurrent { get; set; }

    public bool IsLocal { get; set; }

    /// <summary>
    /// Set for a user the current user may view but not manage.
    /// </summary>
    public bool DenyDetailAccess { get; set; }

    public bool IsRegisteredInCurrentApplication { get; set; }

    public AuthenticationMethod AuthenticationMethod { get; set; }

    /// <summary>
    /// Role names.
    /// </summary>
    public string[] Roles { get; set; } = [];

    public HierarchyNodeProfileAssociation[] Profiles { get; set; } = [];
}
