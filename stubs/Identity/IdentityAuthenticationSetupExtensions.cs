// Stands in for the program's sign-in through the identity server: users from the settings, HTTP Basic.
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Identity;

public static class IdentityAuthenticationSetupExtensions
{
    /// <summary>
    /// The setting section holding the users, e.g. Identity:Users:0:UserName.
    /// </summary>
    public const string UsersSection = "Identity:Users";

    /// <summary>
    /// Registers the user store, filled from the settings, and makes <see cref="BasicAuthenticationHandler"/>
    /// the default authentication scheme.
    /// </summary>
    public static IServiceCollection AddEm2sIdentityAuthentication(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddIdentityUserStore(configuration);
        services.AddAuthentication(BasicAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(BasicAuthenticationHandler.SchemeName, null);

        return services;
    }

    /// <summary>
    /// The one store the sign-in and the API clients share.
    /// </summary>
    internal static IServiceCollection AddIdentityUserStore(this IServiceCollection services, IConfiguration configuration)
    {
        services.TryAddSingleton(_ => new IdentityUserStore(configuration.GetSection(UsersSection).Get<IdentityUserAccount[]>() ?? []));

        return services;
    }
}
