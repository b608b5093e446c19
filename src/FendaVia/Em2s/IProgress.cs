namespace FendaVia.Em2s;

/// <summary>
/// Receives a progress value between 0 and 1, or null when only the operation changes.
/// </summary>
public interface IProgress
{
    void Report(decimal? value, string? operation);
}
