using System.Resources;

namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

/// <summary>
/// The texts of the acquisition table and of its exports (AcquisitionResources.resx).
/// </summary>
internal static class AcquisitionResources
{
    public static ResourceManager ResourceManager { get; } = new(typeof(AcquisitionResources).FullName!, typeof(AcquisitionResources).Assembly);
}
