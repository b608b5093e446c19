/*
 * Declares a runtime that exposes its status and is started and stopped asynchronously.
 */
namespace FendaVia.Em2s.Runtime;

public interface IEm2sRuntime
{
    RuntimeStatus Status { get; }

    Task StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}
