/*
 * Creates the execution repository of a simulation and the configuration repository of a
 * configuration version.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Execution;

public interface IExecutionRepositoriesFactory
{
    IExecutionRepository CreateExecutionRepository(Simulation simulation);

    IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version);
}
