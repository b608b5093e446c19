namespace FendaVia.Em2s.Runtime.Services;

/// <summary>
/// Applies a configuration version: closes and validates it, then restarts the simulation on it.
/// </summary>
public interface IRuntimeVersionManager
{
    Task<ConfigurationVersionValidationResults> ApplyAsync(int? versionId = null, IProgress? progress = null, ConfigurationUser? user = null);

    Task<ConfigurationVersionValidationResults> ApplyLatestClosedVersionAsync(IProgress? progress = null, ConfigurationUser? user = null);
}
