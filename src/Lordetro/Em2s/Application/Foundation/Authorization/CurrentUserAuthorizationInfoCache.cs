using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
/// The authorization info of the current request's user, set by <see cref="UserAuthorizationInfoMiddleware"/>.
/// One instance serves every request: the value follows the request's async flow.
/// </summary>
public class CurrentUserAuthorizationInfoCache
{
    private readonly AsyncLocal<UserAuthorizationInfo?> current = new();

    public UserAuthorizationInfo? Current
    {
        get => current.Value;
        set => current.Value = value;
    }
}
