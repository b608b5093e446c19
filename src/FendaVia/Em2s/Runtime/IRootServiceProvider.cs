namespace FendaVia.Em2s.Runtime;

/// <summary>
/// The root container of the program, handed to singletons that need a scoped service for one
/// piece of work (see <see cref="IServiceProviderExtensions"/>).
/// </summary>
public interface IRootServiceProvider : IServiceProvider
{
}
