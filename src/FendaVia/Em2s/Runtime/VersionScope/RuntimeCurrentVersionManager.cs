/*
 * Holds the current version id in a volatile field, where -1 means unset, so any negative value
 * reads back as null.
 */
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Runtime.VersionScope;

[ExcludeFromCodeCoverage]
internal class RuntimeCurrentVersionManager : IRuntimeCurrentVersionManager
{
    private volatile int versionId = -1;

    public void SetCurrentVersion(int versionId)
    {
        this.versionId = versionId;
    }

    public int? GetCurrentVersion()
    {
        if (versionId < 0)
            return null;
        return versionId;
    }
}
