using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application;

/// <summary>
/// The configuration version the application currently runs, null before the first one, and the
/// default simulation.
/// </summary>
public interface IApplicationContext
{
    ConfigurationVersion? Version { get; }

    Simulation? Simulation { get; }
}
