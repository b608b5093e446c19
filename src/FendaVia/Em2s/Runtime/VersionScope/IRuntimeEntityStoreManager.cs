using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime.VersionScope;

/// <summary>
/// Loader in charge of creating entity store for version.
/// </summary>
internal interface IRuntimeEntityStoreManager
{
    /// <summary>
    /// Create an entity store for the specified version.
    /// </summary>
    /// <param name="options">Specific load options (use default configuration otherwise).</param>
    IEntityStore CreateEntityStore(Simulation simulation, EntityStoreLoadOptions options);

    /// <summary>
    /// Dispose entity store for a version id.
    /// </summary>
    void DisposeEntityStore(int versionId);

    /// <summary>
    /// Get the entity store for version id.
    /// </summary>
    IEntityStore GetEntityStore(int versionId);
}
