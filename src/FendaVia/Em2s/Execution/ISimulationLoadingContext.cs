namespace FendaVia.Em2s.Execution;

/// <summary>
/// Given to each entity when it is initialized, once every entity of the simulation is loaded.
/// </summary>
public interface ISimulationLoadingContext : IEm2sServiceProvider
{
    Simulation Simulation { get; }

    IExecutionApplication Application { get; }

    ReadOnlyEntitySet Entities { get; }
}
