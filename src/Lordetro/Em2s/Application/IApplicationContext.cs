using FendaVia.Em2s.Configuration;

namespace Lordetro.Em2s.Application;

/// <summary>
/// The configuration version the application currently runs; null before the first one.
/// </summary>
public interface IApplicationContext
{
    ConfigurationVersion? Version { get; }
}
