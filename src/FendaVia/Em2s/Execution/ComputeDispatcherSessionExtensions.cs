/*
 * Creates a compute session bound to the execution context; its computations run when the caller
 * disposes it.
 */
using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Execution;

public static class ComputeDispatcherSessionExtensions
{
    public static ComputeDispatcherSession StartComputeSession(this IExecutionContext executionContext, ILogger logger)
    {
        return new ComputeDispatcherSession(executionContext, logger);
    }
}
