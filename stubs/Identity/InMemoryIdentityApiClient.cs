// Stands in for the identity server API clients: they work on the users kept in IdentityUserStore.
using Microsoft.AspNetCore.Http;

namespace Lordetro.Em2s.Identity.HttpClients;

/// <summary>
/// The calls of <see cref="IUserClient"/> are made as the user of the current HTTP request. The
/// stand-in knows no LDAP server and no federated identity provider.
/// </summary>
public sealed class InMemoryIdentityApiClient(IdentityUserStore users, IHttpContextAccessor httpContextAccessor)
    : IUsersClient, IUserClient, IAdministrationClient
{
    public Task<UserResponseModel> GetUserAsync(string userName, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(ToModel(Get(userName), new UserResponseModel()));
    }

    public Task<ICollection<UserResponseModel>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ICollection<UserResponseModel>>(users.Users.Select(user => ToModel(user, new UserResponseModel())).ToList());
    }

    public Task<ICollection<UserWithFilteredClaimsModel>> GetAsync(string application)
    {
        return Task.FromResult<ICollection<UserWithFilteredClaimsModel>>(users.Users
            .Where(user => user.Applications.Contains(application, StringComparer.OrdinalIgnoreCase))
            .Select(user => ToModel(user, new UserWithFilteredClaimsModel
            {
                UserClaims = user.AdministeredApplications
                    .Where(administered => string.Equals(administered, application, StringComparison.OrdinalIgnoreCase))
                    .Select(administered => new UserClaimModel { Type = IdentityClaimsExtensions.ApplicationAdministratorClaimType, Value = administered })
                    .ToList(),
            }))
            .ToList());
    }

    public Task<UserResponseModel> GetUserFromLdapAsync(string userName)
    {
        throw new ApiException(404, $"No LDAP server knows the user '{userName}'.");
    }

    public Task PostAsync(UserRequestModel body)
    {
        if (!users.TryAdd(Apply(body, new IdentityUserAccount { UserName = body.UserName })))
        {
            throw new ApiException(409, $"The user '{body.UserName}' already exists.");
        }

        return Task.CompletedTask;
    }

    public Task PutAsync(UserRequestModel body)
    {
        Update(body.UserName, user => Apply(body, user));

        return Task.CompletedTask;
    }

    public Task ResetPasswordAsync(PasswordResetModel body)
    {
        Update(body.UserName, user => user with { Password = body.NewPassword });

        return Task.CompletedTask;
    }

    public Task DeleteApplicationAsync(AppUserApplicationModel body)
    {
        Update(body.UserName, user => user with
        {
            Applications = user.Applications.Where(application => !string.Equals(application, body.Application, StringComparison.OrdinalIgnoreCase)).ToArray(),
        });

        return Task.CompletedTask;
    }

    public Task<UserResponseModel> GetCurrentUserAsync()
    {
        return Task.FromResult(ToModel(Get(CurrentUserName()), new UserResponseModel()));
    }

    public Task ChangePasswordAsync(PasswordChangeModel body)
    {
        var userName = CurrentUserName();

        if (Get(userName).Password != body.OldPassword)
        {
            throw new ApiException(400, "The old password is wrong.");
        }

        Update(userName, user => user with { Password = body.NewPassword });

        return Task.CompletedTask;
    }

    public Task<OverviewInfo> GetOverviewAsync()
    {
        return Task.FromResult(new OverviewInfo());
    }

    private static IdentityUserAccount Apply(UserRequestModel body, IdentityUserAccount user)
    {
        return user with
        {
            FirstName = body.FirstName,
            LastName = body.LastName,
            Email = body.Email,
            Phone = body.Phone,
            Language = body.Language,
            IsActive = body.IsActive,
            AuthenticationMethod = body.AuthenticationMethod,
            Applications = body.Applications.ToArray(),
        };
    }

    private static T ToModel<T>(IdentityUserAccount user, T model)
        where T : UserResponseModel
    {
        model.UserName = user.UserName;
        model.FirstName = user.FirstName;
        model.LastName = user.LastName;
        model.Email = user.Email;
        model.Phone = user.Phone;
        model.Language = user.Language ?? string.Empty;
        model.IsActive = user.IsActive;
        model.IsLocal = user.AuthenticationMethod == AuthenticationMethod.Default;
        model.AuthenticationMethod = user.AuthenticationMethod;
        model.Applications = user.Applications.ToList();
        model.AdministeredApplications = user.AdministeredApplications.ToList();

        return model;
    }

    private IdentityUserAccount Get(string userName)
    {
        return users.Find(userName) ?? throw new ApiException(404, $"The user '{userName}' does not exist.");
    }

    private void Update(string userName, Func<IdentityUserAccount, IdentityUserAccount> change)
    {
        if (!users.TryUpdate(userName, change))
        {
            throw new ApiException(404, $"The user '{userName}' does not exist.");
        }
    }

    private string CurrentUserName()
    {
        return httpContextAccessor.HttpContext?.User.Identity?.Name
            ?? throw new ApiException(401, "No user is signed in.");
    }
}
