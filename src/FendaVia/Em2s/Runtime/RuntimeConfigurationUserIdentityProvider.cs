using Microsoft.AspNetCore.Http;
using Lordetro.Em2s.Application.Authorization;
using System.Security.Principal;

namespace FendaVia.Em2s.Runtime;

internal class RuntimeConfigurationUserIdentityProvider : IScopedConfigurationUserIdentityProvider
{
    private readonly IHttpContextAccessor contextAccessor;
    private readonly IAuthorizationChecker authorizationChecker;
    private readonly IConfigurationUserScope configurationUserScope;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuntimeConfigurationUserIdentityProvider"/> class.
    /// </summary>
    /// <param name="contextAccessor">The HTTP context accessor.</param>
    /// <param name="authorizationChecker">The authorization checker.</param>
    /// <param name="configurationUserScope">The configuration user scope.</param>
    public RuntimeConfigurationUserIdentityProvider(IHttpContextAccessor contextAccessor,
        IAuthorizationChecker authorizationChecker,
        IConfigurationUserScope configurationUserScope)
    {
        this.contextAccessor = contextAccessor;
        this.authorizationChecker = authorizationChecker;
        this.configurationUserScope = configurationUserScope;
    }

    /// <summary>
    /// Gets an id of the user asking for versions repository.
    /// </summary>
    /// <returns>
    /// The an id of the user asking for versions repository.
    /// </returns>
    public ConfigurationUser GetUser()
    {
        // Outside an HTTP request the thread principal is used, so background work can still
        // identify a user.
        IPrincipal? principal = contextAccessor?.HttpContext?.User ?? Thread.CurrentPrincipal;
        string? userName = principal?.Identity?.Name;

        // A blank user name is never treated as administrator, and the permission check is skipped
        // for it.
        bool isAdmin = !string.IsNullOrWhiteSpace(userName)
            && AsyncHelper.RunSynchronously<bool>(async () => await authorizationChecker.IsGrantedAsync(PlatformApplicationPermissions.AccessConfiguratorInEdition));

        // The user name is used both as the identifier and as the display name.
        return new ConfigurationUser(id: userName, isAdministrator: isAdmin, configurationUserScope.GetContext(), userName);
    }
}
