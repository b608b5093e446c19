/*
 * Hands out compute sessions for the execution context given at construction, through
 * StartComputeSession.
 */
using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Execution;

internal sealed class ComputeDispatcherSessionFactory(IExecutionContext executionContext) : IComputeDispatcherSessionFactory
{
    public ComputeDispatcherSession Create(ILogger logger)
    {
        return executionContext.StartComputeSession(logger);
    }
}
