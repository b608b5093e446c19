namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// Gives roles and profiles to a user signed in through an outside provider who has none stored.
/// </summary>
public interface IAutoProvisionedUserHandler
{
    void Handle(AutoProvisionedUserContext context);
}
