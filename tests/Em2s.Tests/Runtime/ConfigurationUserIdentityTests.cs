/*
 * Checks how the runtime resolves the configuration user. The name comes from the current HTTP
 * request's principal when there is one, otherwise from the thread principal. Administrator status
 * comes from asking the authorization checker for the configurator-in-edition permission. A
 * recording checker captures every permission asked, so one test can show that a blank name never
 * reaches the check. A provider holding only the stateless provider shows that a request user
 * without the runtime registrations is no administrator and keeps the name as display name.
 */
using System.Security.Claims;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Em2s.Tests.Runtime;

public class ConfigurationUserIdentityTests
{
    [Fact]
    public void RequestUserGrantedTheConfiguratorIsAdministrator()
    {
        var checker = new TestAuthorizationChecker(granted: true);
        var provider = RuntimeProvider(checker);
        // Setting HttpContext on the accessor makes this principal the request user seen by the
        // GetUser call that follows.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = Principal("alice") };

        var user = provider.GetRequiredService<IConfigurationUserIdentityProvider>().GetUser();

        Assert.Equal(("alice", true, ConfigurationUserContext.Asset), (user.Id, user.IsAdministrator, user.Context));
        Assert.Equal([PlatformApplicationPermissions.AccessConfiguratorInEdition], checker.Asked);
    }

    [Fact]
    public void ThreadPrincipalIsUsedOutsideARequest()
    {
        var provider = RuntimeProvider(new TestAuthorizationChecker(granted: false));
        // The thread principal stays with this thread after the test, so it is saved here and put
        // back in finally, even when an assert fails.
        var previous = Thread.CurrentPrincipal;
        Thread.CurrentPrincipal = Principal("bob");

        try
        {
            var user = provider.GetRequiredService<IConfigurationUserIdentityProvider>().GetUser();

            // The checker answers false here, so the thread user is found but is not an
            // administrator.
            Assert.Equal(("bob", false), (user.Id, user.IsAdministrator));
        }
        finally
        {
            Thread.CurrentPrincipal = previous;
        }
    }

    [Fact]
    public void BlankUserIsNeverAdministrator()
    {
        var checker = new TestAuthorizationChecker(granted: true);
        var provider = RuntimeProvider(checker);
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = Principal(" ") };

        var user = provider.GetRequiredService<IConfigurationUserIdentityProvider>().GetUser();

        Assert.False(user.IsAdministrator);
        // The checker was never asked: a whitespace name is turned away before any permission
        // check.
        Assert.Empty(checker.Asked);
    }

    [Fact]
    public void WithoutScopedProviderTheRequestUserIsNotAdministrator()
    {
        // Only the HTTP accessor and the stateless provider are registered, with no user scope and
        // no checker, so nothing can grant administrator rights.
        var provider = new ServiceCollection()
            .AddHttpContextAccessor()
            .AddSingleton<IConfigurationUserIdentityProvider, StatelessConfigurationUserIdentityProvider>()
            .BuildServiceProvider();
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = Principal("carol") };

        var user = provider.GetRequiredService<IConfigurationUserIdentityProvider>().GetUser();

        Assert.Equal(("carol", false, "carol"), (user.Id, user.IsAdministrator, user.DisplayName));
    }

    /// <summary>
    /// The runtime's registrations, with the configuration user scope and a checker standing for
    /// the authorization area.
    /// </summary>
    private static ServiceProvider RuntimeProvider(IAuthorizationChecker checker)
    {
        var services = new ServiceCollection();
        services.AddEm2sRuntime(new ConfigurationBuilder().Build());
        // The configuration user scope and the recording checker complete what AddEm2sRuntime
        // registers, so GetUser can reach the permission check.
        services.AddSingleton<IConfigurationUserScope, ConfigurationUserScope>();
        services.AddSingleton(checker);

        return services.BuildServiceProvider();
    }

    private static ClaimsPrincipal Principal(string name)
    {
        return new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, name)], "Test"));
    }

    /// <summary>
    /// Records each application permission it is asked about and answers with the fixed granted
    /// value; its other three checks answer false whatever they are given.
    /// </summary>
    private sealed class TestAuthorizationChecker(bool granted) : IAuthorizationChecker
    {
        public List<ApplicationPermission> Asked { get; } = [];

        public Task<bool> IsGrantedAsync(ApplicationPermission permission)
        {
            Asked.Add(permission);

            return Task.FromResult(granted);
        }

        public Task<bool> IsGrantedAsync(ProfilePermission permission, SecurableHierarchyNode node) => Task.FromResult(false);

        public Task<bool> HasProfilePermission(ProfilePermission profilePermission) => Task.FromResult(false);

        public Task<bool> IsCurrentUserAdmin() => Task.FromResult(false);
    }
}
