using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Keeps the default simulation: the one the runtime loads, on the version last applied.
/// </summary>
public interface ISimulationManager
{
    Simulation? GetDefault();

    Simulation UpdateDefault(DefaultSimulationSettings settings);
}

public class DefaultSimulationSettings
{
    public DefaultSimulationSettings(ConfigurationVersion version)
    {
        ValidationHelper.IsNotNull(version, nameof(version));

        Version = version;
    }

    public ConfigurationVersion Version { get; }
}
