/*
 * Provides the configuration application by resolving each member from the host service provider
 * on first access and caching it in a Lazy, so construction resolves nothing. TryGetService is the
 * exception: it queries the provider on every call.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Runtime;

[ExcludeFromCodeCoverage]
internal class RuntimeConfigurationApplication : IConfigurationApplication
{
    private readonly IServiceProvider serviceProvider;

    private readonly Lazy<Version> version;
    private readonly Lazy<SiteApplication> site;
    private readonly Lazy<IModelMetadata> model;
    private readonly Lazy<IConfigurationVersionManager> versionManager;
    private readonly Lazy<IConfigurationRepositoriesFactory> repositoriesFactory;
    private readonly Lazy<ReadOnlyCollection<ApplicationModuleInfo>> modules;

    public RuntimeConfigurationApplication(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;

        // GetService returns null for an unregistered type, and the null-forgiving operator hides
        // that, so the property yields null instead of throwing. The default Lazy mode makes the
        // first resolution thread-safe and reuses it for this instance.
        version = new(() => serviceProvider.GetService<Version>()!);
        site = new(() => serviceProvider.GetService<SiteApplication>()!);
        model = new(() => serviceProvider.GetService<IModelMetadata>()!);
        versionManager = new(() => serviceProvider.GetService<IConfigurationVersionManager>()!);
        repositoriesFactory = new(() => serviceProvider.GetService<IConfigurationRepositoriesFactory>()!);
        modules = new(() => serviceProvider.GetService<ReadOnlyCollection<ApplicationModuleInfo>>()!);
    }

    public Version Version => version.Value;

    public SiteApplication Site => site.Value;

    public IModelMetadata Model => model.Value;

    public IConfigurationVersionManager VersionManager => versionManager.Value;

    public IConfigurationRepositoriesFactory RepositoriesFactory => repositoriesFactory.Value;

    public ReadOnlyCollection<ApplicationModuleInfo> Modules => modules.Value;

    /// <summary>
    /// This is not cached like the properties, so the registered lifetime applies to each call.
    /// </summary>
    public object? TryGetService(Type serviceType)
    {
        return serviceProvider.GetService(serviceType);
    }
}
