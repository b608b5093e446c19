namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Work run by the host, in ascending <see cref="Order"/>, before the runtime starts.
/// </summary>
public interface IStartupTask
{
    int Order { get; }

    string Name { get; }

    /// <summary>
    /// When set, a failure of this task stops the start instead of being logged and skipped.
    /// </summary>
    bool RethrowException { get; }

    Task ExecuteAsync(CancellationToken cancellationToken);
}
