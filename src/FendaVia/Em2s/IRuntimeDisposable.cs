namespace FendaVia.Em2s;

/// <summary>
/// Disposed by the runtime when the version scope that created the instance ends.
/// </summary>
public interface IRuntimeDisposable
{
    void Dispose();
}
