/*
 * Supplies an IProgress whose reports are dropped, for callers that were given no progress.
 */
namespace FendaVia.Em2s;

public static class Progress
{
    public static IProgress None { get; } = new NoProgress();

    private sealed class NoProgress : IProgress
    {
        public void Report(decimal? value, string? operation)
        {
        }
    }
}
