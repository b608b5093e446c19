/*
 * Holds the current version; versioned services cannot be resolved while it is null.
 */
namespace FendaVia.Em2s.Runtime.VersionScope;

public interface IRuntimeCurrentVersionManager
{
    void SetCurrentVersion(int versionId);

    int? GetCurrentVersion();
}
