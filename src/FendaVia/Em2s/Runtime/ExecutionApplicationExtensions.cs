/*
 * Reads the runtime mode from the Em2sRuntimeConfiguration service that the application resolves.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Configuration;

namespace FendaVia.Em2s.Runtime;

public static class ExecutionApplicationExtensions
{
    public static RuntimeMode GetRuntimeMode(this IExecutionApplication application)
    {
        return application.GetService<Em2sRuntimeConfiguration>().Mode;
    }
}
