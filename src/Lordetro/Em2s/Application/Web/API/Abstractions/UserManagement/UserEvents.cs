namespace Lordetro.Em2s.Application.Web.API.Abstractions.UserManagement;

/// <summary>
/// Published on the internal bus when a user was added (or, already known to the identity server,
/// registered again).
/// </summary>
public interface IUserCreated
{
    string UserId { get; }
}

public interface IUserUpdated
{
    string UserId { get; }
}

public interface IUserDeleted
{
    string UserId { get; }
}
