using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime.VersionScope;

/// <summary>
/// Loader in charge of creating execution context for version.
/// </summary>
internal interface IRuntimeExecutionContextManager
{
    /// <summary>
    /// Create an execution context for the specified version.
    /// </summary>
    IExecutionContext CreateExecutionContext(Simulation simulation);

    /// <summary>
    /// Dispose execution context for a version id.
    /// </summary>
    void DisposeExecutionContext(int versionId);

    /// <summary>
    /// Get the execution context for version id.
    /// </summary>
    IExecutionContext GetExecutionContext(int versionId);
}
