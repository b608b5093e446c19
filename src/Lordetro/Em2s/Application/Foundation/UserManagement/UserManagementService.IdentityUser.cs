using Lordetro.Em2s.Application.UserManagement;
using Lordetro.Em2s.Identity.HttpClients;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

partial class UserManagementService
{
    /// <summary>
    /// The identity server's body for the user, registered in this application besides the
    /// applications the existing account has.
    /// </summary>
    private UserRequestModel TranslateIdentityUserModel(User user, UserResponseModel? existingUser)
    {
        return new UserRequestModel
        {
            UserName = user.UserName,
            FirstName = user.FirstName,
            LastName = user.LastName,
            Email = user.Email,
            Phone = user.Phone,
            Language = user.Language,
            IsActive = user.IsActive,
            AuthenticationMethod = user.AuthenticationMethod,
            Applications = (existingUser?.Applications ?? []).Append(applicationName).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
        };
    }
}
