using FendaVia.Em2s.Configuration;

namespace Lordetro.Em2s.Application.Configurator;

/// <summary>
/// Published on the internal bus once the runtime has loaded and started a configuration version.
/// </summary>
public record ConfigurationVersionAppliedEvent(ConfigurationVersion Version);
