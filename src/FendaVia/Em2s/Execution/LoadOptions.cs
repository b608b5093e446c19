/*
 * Options for loading a simulation and for loading an entity store. Both default to Progress.None
 * and to not forcing an invalid configuration version.
 */
namespace FendaVia.Em2s.Execution;

public class SimulationLoadOptions
{
    public IProgress Progress { get; set; } = Em2s.Progress.None;

    public bool ForceInvalidConfigurationVersion { get; set; }
}

public class EntityStoreLoadOptions
{
    public IProgress Progress { get; set; } = Em2s.Progress.None;

    public bool ForceInvalidConfigurationVersion { get; set; }
}
