/*
 * Registers the services that discover and load modules, then turns them into a single module
 * service whose registration locks further modularity changes. The Use* methods replace any
 * existing registration of their service type, while AddModuleProvider appends, so several module
 * providers can feed the module service. Every registration goes through
 * CheckModularityServicesState, which throws once an IModuleService is registered.
 */
namespace Lordetro.Em2s.Application.Foundation.Modularity;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using FendaVia.Em2s.Runtime;

public static class ModularitySetupExtensions
{
	public static IServiceCollection AddModularityInfrastructure(this IServiceCollection services)
	{
		// The enabled-modules provider is appended beside any providers already added, whereas the
		// catalog provider and the loader replace earlier choices.
		services.AddModuleProvider<EnabledModulesProvider>();
		services.UseModuleCatalogProvider<AppSettingsModulesCatalogProvider>();
		services.UseModulesLoader<AssemblyLoadContextModulesLoader>();

		return services;
	}

	/// <summary>
	/// Loads the enabled modules with the modularity services registered so far and registers the
	/// resulting <see cref="IModuleService"/>, after which those services can no longer change.
	/// The modules are needed before the application's service provider exists (they add
	/// services to it), so the modularity services are resolved from a provider built for this
	/// step only.
	/// </summary>
	public static ModuleService AddModuleService(this IServiceCollection services)
	{
		ModuleService moduleService;

		// The temporary provider is disposed at the end of this block, along with any disposable
		// singletons it created; the application's own provider later creates its own instances
		// from the same registrations.
		using (ServiceProvider modularityProvider = services.BuildServiceProvider())
		{
			moduleService = new ModuleService(modularityProvider.GetServices<IModulesProvider>());
		}

		services.AddSingleton(moduleService);
		services.AddSingleton<IModuleService>(moduleService);

		return moduleService;
	}

	public static IServiceCollection UseModuleProvider<TModuleProvider>(this IServiceCollection services)
		where TModuleProvider : class, IModulesProvider
	{
		return services
			.CheckModularityServicesState<IModulesProvider>()
			.RemoveAll<IModulesProvider>()
			.AddSingleton<IModulesProvider, TModuleProvider>();
	}

	public static IServiceCollection UseModuleProvider(this IServiceCollection services,
		IModulesProvider modulesProvider)
	{
		return services
			.CheckModularityServicesState<IModulesProvider>()
			.RemoveAll<IModulesProvider>()
			.AddSingleton(modulesProvider);
	}

	public static IServiceCollection AddModuleProvider<TModuleProvider>(this IServiceCollection services)
		where TModuleProvider : class, IModulesProvider
	{
		return services
			.CheckModularityServicesState<IModulesProvider>()
			.AddSingleton<IModulesProvider, TModuleProvider>();
	}

	public static IServiceCollection AddModuleProvider(this IServiceCollection services,
		IModulesProvider modulesProvider)
	{
		return services
			.CheckModularityServicesState<IModulesProvider>()
			.AddSingleton(modulesProvider);
	}

	public static IServiceCollection UseModuleCatalogProvider<TModuleCatalogProvider>(
		this IServiceCollection services)
		where TModuleCatalogProvider : class, IModulesCatalogProvider
	{
		return services
			.CheckModularityServicesState<IModulesCatalogProvider>()
			.RemoveAll<IModulesCatalogProvider>()
			.AddSingleton<IModulesCatalogProvider, TModuleCatalogProvider>();
	}

	public static IServiceCollection UseModulesLoader<TModulesLoader>(this IServiceCollection services)
		where TModulesLoader : class, IModulesLoader
	{
		return services
			.CheckModularityServicesState<IModulesLoader>()
			.RemoveAll<IModulesLoader>()
			.AddSingleton<IModulesLoader, TModulesLoader>();
	}

	private static IServiceCollection CheckModularityServicesState<TService>(this IServiceCollection services)
	{
		// Only the presence of an IModuleService registration is checked, so the other calls may
		// come in any order among themselves.
		if (services.Any(x => x.ServiceType == typeof(IModuleService)))
		{
			throw new InvalidOperationException($"The {typeof(TService)} service can't be registered at this point of the application lifecycle. " +
			                                    "This method should be called only before the application is started (in ApplicationStartOptions.ConfigureServices)");
		}

		return services;
	}
}
