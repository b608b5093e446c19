/*
 * Shortcuts for reporting only a fraction, only an operation, or a position within a count.
 */
namespace FendaVia.Em2s;

public static class ProgressExtensions
{
    public static void Report(this IProgress progress, decimal value)
    {
        progress.Report(value, null);
    }

    public static void Report(this IProgress progress, string operation)
    {
        progress.Report(null, operation);
    }

    public static void Report(this IProgress progress, int index, int count, string? operation = null)
    {
        // A count of zero reports completion (1) and does not divide by zero. For example, index 3
        // of 4 reports 0.75.
        progress.Report(count == 0 ? 1m : (decimal)index / count, operation);
    }
}
