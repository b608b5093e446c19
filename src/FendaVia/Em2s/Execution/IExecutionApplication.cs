/*
 * The runtime application as a whole: its version, site, model metadata and modules. It also gives
 * access to the managers for configuration versions, repositories, execution and the default
 * simulation.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Execution;

public interface IExecutionApplication : IEm2sServiceProvider
{
    Version Version { get; }

    SiteApplication Site { get; }

    IModelMetadata Model { get; }

    ReadOnlyCollection<ApplicationModuleInfo> Modules { get; }

    IConfigurationVersionManager ConfigurationVersionManager { get; }

    IExecutionRepositoriesFactory RepositoriesFactory { get; }

    IExecutionManager ExecutionManager { get; }

    ISimulationManager SimulationManager { get; }
}
