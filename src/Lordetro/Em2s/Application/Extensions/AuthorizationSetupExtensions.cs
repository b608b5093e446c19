using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.Web.API.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Extensions;

internal static class AuthorizationSetupExtensions
{
    /// <summary>
    /// Registers the platform's roles and profiles, the authorization of the current user and the
    /// store of custom profiles and users' rights. The services the per-request middleware takes
    /// are singletons: the info of the request follows its async flow. A service registered before,
    /// as a module or a test may, is kept.
    /// </summary>
    public static IServiceCollection AddEm2sAuthorization(this IServiceCollection services)
    {
        var configuration = new AuthorizationConfiguration();
        configuration.AddRole(DefaultRoleDefinitions.Administrator, LocalizableString.FromString("Administrator"),
            PlatformApplicationPermissions.AccessConfiguratorInEdition);
        configuration.AddRole(DefaultRoleDefinitions.Configurator, LocalizableString.FromString("Configurator"),
            PlatformApplicationPermissions.AccessConfiguratorInEdition);
        configuration.AddProfile(DefaultProfileDefinitions.Operator, LocalizableString.FromString("Operator"),
            PlatformHierarchicalPermissions.TimeSeriesManualDataEntry, PlatformHierarchicalPermissions.ViewEntityComment);
        configuration.AddProfile(DefaultProfileDefinitions.Manager, LocalizableString.FromString("Manager"),
            PlatformHierarchicalPermissions.ManageUser, PlatformHierarchicalPermissions.TimeSeriesManualDataEntry,
            PlatformHierarchicalPermissions.ViewEntityComment, PlatformHierarchicalPermissions.ManageEntityComment);

        services.AddHttpContextAccessor();
        services.TryAddSingleton<IRootServiceProvider>(provider => new RootServiceProvider(provider));
        services.TryAddSingleton<IAuthorizationConfiguration>(configuration);
        services.TryAddSingleton<IAuthorizationProviderInternal, AuthorizationConfigurationAdapter>();
        services.TryAddSingleton<IAuthorizationProvider, AuthorizationProvider>();
        services.TryAddScoped<IAuthorizationRepository, PostgreSqlAuthorizationRepository>();
        services.TryAddSingleton<IIdentityService, HttpContextIdentityService>();
        services.TryAddSingleton<CurrentUserAuthorizationInfoCache>();
        services.TryAddSingleton<IUserAuthorizationInfoProvider, UserAuthorizationInfoProvider>();
        services.TryAddSingleton<IAuthorizationChecker, UserAuthorizationChecker>();

        return services;
    }
}
