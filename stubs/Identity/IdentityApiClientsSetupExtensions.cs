// Stands in for the registration of the identity server API clients: they work on the in-memory users.
using Lordetro.Em2s.Identity.HttpClients;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Identity;

public static class IdentityApiClientsSetupExtensions
{
    /// <summary>
    /// The setting section of <see cref="IdentityServerResourceOptions"/>, e.g. Identity:ApplicationName.
    /// </summary>
    public const string Section = "Identity";

    /// <summary>
    /// Registers the clients, on the user store <see cref="IdentityAuthenticationSetupExtensions.AddEm2sIdentityAuthentication"/>
    /// signs in against, and the options instance.
    /// </summary>
    public static IServiceCollection AddEm2sIdentityApiClients(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddIdentityUserStore(configuration);
        services.AddHttpContextAccessor();
        services.TryAddSingleton(configuration.GetSection(Section).Get<IdentityServerResourceOptions>() ?? new IdentityServerResourceOptions());
        services.TryAddSingleton<InMemoryIdentityApiClient>();
        services.TryAddSingleton<IUsersClient>(provider => provider.GetRequiredService<InMemoryIdentityApiClient>());
        services.TryAddSingleton<IUserClient>(provider => provider.GetRequiredService<InMemoryIdentityApiClient>());
        services.TryAddSingleton<IAdministrationClient>(provider => provider.GetRequiredService<InMemoryIdentityApiClient>());

        return services;
    }
}
