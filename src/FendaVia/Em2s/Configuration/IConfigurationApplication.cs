/*
 * Exposes, next to its service provider, what configuration code reaches: versions and their
 * stores, model metadata and modules.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Configuration;

public interface IConfigurationApplication : IEm2sServiceProvider
{
    Version Version { get; }

    SiteApplication Site { get; }

    IModelMetadata Model { get; }

    IConfigurationVersionManager VersionManager { get; }

    IConfigurationRepositoriesFactory RepositoriesFactory { get; }

    ReadOnlyCollection<ApplicationModuleInfo> Modules { get; }
}
