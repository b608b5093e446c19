using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Starts compute sessions on the execution context of the version currently running.
/// </summary>
public interface IComputeDispatcherSessionFactory
{
    ComputeDispatcherSession Create(ILogger logger);
}
