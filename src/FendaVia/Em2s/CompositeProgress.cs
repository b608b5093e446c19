namespace FendaVia.Em2s;

/// <summary>
/// Forwards each report to every given progress; null entries are skipped.
/// </summary>
public class CompositeProgress : IProgress
{
    private readonly IProgress[] progresses;

    public CompositeProgress(params IProgress?[] progresses)
    {
        this.progresses = progresses.OfType<IProgress>().ToArray();
    }

    public void Report(decimal? value, string? operation)
    {
        foreach (var progress in progresses)
        {
            progress.Report(value, operation);
        }
    }
}
