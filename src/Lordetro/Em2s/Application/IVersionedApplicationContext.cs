namespace Lordetro.Em2s.Application;

/// <summary>
/// The application context of one version, with the services of the application.
/// </summary>
public interface IVersionedApplicationContext : IApplicationContext, IServiceProvider
{
}
