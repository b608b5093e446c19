namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Versions follow one another: at most one is open (no end date) and it is the current one.
/// </summary>
public interface IConfigurationVersionManager
{
    ConfigurationVersion[] Get(ConfigurationVersionCriteria criteria);

    ConfigurationVersion? GetCurrent();

    void Create(ConfigurationVersion version);

    void AutoConfigure(AutoConfigurationOptions options);

    ConfigurationVersionValidationResults? CloseCurrent(ConfigurationVersionClosingOptions options);

    /// <summary>
    /// Never null: the empty results when no version is open.
    /// </summary>
    ConfigurationVersionValidationResults CloseCurrentVersionWithoutValidationAndAutoConfiguration();
}
