namespace FendaVia.Em2s.Runtime.VersionScope;

/// <summary>
/// Loader in charge of disposing resources linked to a version id.
/// </summary>
internal interface IRuntimeScopeDisposer
{
    /// <summary>
    /// Dispose the scope resources (<see cref="IEntityStore"/> and <see cref="IExecutionContext"/>).
    /// </summary>
    void DisposeScope(int versionId);
}
