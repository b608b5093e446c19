namespace FendaVia.Em2s.Configuration;

public class ConfigurationVersionCriteria
{
    public int? VersionId { get; set; }
}

public class ConfigurationVersionClosingOptions
{
    public bool SkipValidation { get; set; }

    public bool DisableAutoConfiguration { get; set; }

    public IProgress? Progress { get; set; }
}

public class AutoConfigurationOptions
{
    /// <summary>
    /// Saves every entity in the version, not only the ones changed.
    /// </summary>
    public bool ForceSaveAllEntities { get; set; }
}

public class ConfigurationVersionNotFoundException : Exception
{
    public ConfigurationVersionNotFoundException()
        : base("The configuration version was not found.")
    {
    }
}
