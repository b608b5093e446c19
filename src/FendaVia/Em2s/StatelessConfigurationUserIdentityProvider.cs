using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s;

/// <summary>
/// Get the current user from <see cref="HttpContext" />.
/// If no Ctx User is found in IServiceProvider, it provides a default user.
/// </summary>
/// <seealso cref="IConfigurationUserIdentityProvider" />
internal class StatelessConfigurationUserIdentityProvider : IConfigurationUserIdentityProvider
{
    private readonly IHttpContextAccessor contextAccessor;
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// Resolves the user per call, preferring a scoped provider when one can be resolved.
    /// </summary>
    public StatelessConfigurationUserIdentityProvider(IHttpContextAccessor contextAccessor, IServiceProvider serviceProvider)
    {
        this.contextAccessor = contextAccessor;
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Returns the identified user.
    /// </summary>
    public ConfigurationUser GetUser()
    {
        IConfigurationUserIdentityProvider provider = null;
        try
        {
            // Any failure to resolve the scoped provider is swallowed and the stateless fallback
            // is used.
            provider = serviceProvider.GetRequiredService<IScopedConfigurationUserIdentityProvider>();
        }
        catch
        {
        }

        if (provider == null)
        {
            provider = new StatelessScopedConfigurationUserIdentityProvider(contextAccessor);
        }

        return provider.GetUser();
    }
}

/// <summary>
/// Get the current user from <see cref="HttpContext" />.
/// The user is not static.
/// Name and UserConfigurationName are specialized in the context of the http request.
/// DisplayName is not specialized.
/// Is Found when not coming from standard case of connected java script connected  application
/// </summary>
/// <seealso cref="IConfigurationUserIdentityProvider" />
internal class StatelessScopedConfigurationUserIdentityProvider : IScopedConfigurationUserIdentityProvider
{
    private readonly IHttpContextAccessor contextAccessor;

    /// <summary>
    /// Allows to override context because of SignalR
    /// </summary>
    private string contextName;

    /// <summary>
    /// Allows to override user because when SignalR comes out from valid context we need to provide user in context for internal use.
    /// </summary>
    private ConfigurationUser user;

    public StatelessScopedConfigurationUserIdentityProvider(IHttpContextAccessor contextAccessor)
    {
        this.contextAccessor = contextAccessor;
    }

    /// <summary>
    /// Returns the identified user.
    /// </summary>
    public ConfigurationUser GetUser()
    {
        // A user set through SetUser takes priority over the HTTP context and the thread
        // principal.
        if (this.user != null)
        {
            return user;
        }

        // Uses the request user and falls back to Thread.CurrentPrincipal outside a request; the
        // name may be null.
        string userName = (contextAccessor?.HttpContext?.User ?? Thread.CurrentPrincipal)?.Identity?.Name;
        // A set context name is appended with an underscore, e.g. "bob" with context "hub" gives
        // "bob_hub"; the last argument keeps the plain name.
        return new ConfigurationUser(userName + (this.contextName == null ? string.Empty : "_" + this.contextName), false, ConfigurationUserContext.Asset, userName);
    }

    /// <summary>
    /// Allows to override user because when SignalR comes out from valid context we need to provide user in context for internal use.
    /// </summary>
    public void SetUser(ConfigurationUser user)
    {
        this.user = user;
    }

    public void SetContext(string contextName)
    {
        this.contextName = contextName;
    }

    public void ResetContext()
    {
        this.contextName = null;
    }
}
