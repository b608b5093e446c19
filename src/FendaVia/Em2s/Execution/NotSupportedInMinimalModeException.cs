/*
 * Thrown for an operation not available in minimal mode. Because it derives from
 * NotSupportedException, handlers of that type also catch it.
 */
namespace FendaVia.Em2s.Execution;

public class NotSupportedInMinimalModeException : NotSupportedException
{
    public NotSupportedInMinimalModeException(string message)
        : base(message)
    {
    }
}
