using Microsoft.Extensions.Configuration;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Runtime.Acquisition;
using FendaVia.Em2s.Runtime.License;
using FendaVia.Em2s.TimeSeries;
using TimeZoneConverter;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// The class that represents the runtime configuration
/// </summary>
public class Em2sRuntimeConfiguration : IRuntimeApplicationInformation
{
    /// <summary>
    /// Overrides the TimeZone string once set; until then the zone is resolved again on every read.
    /// </summary>
    private TimeZoneInfo timeZoneInfo;

    #region Public Properties

    /// <summary>
    /// Gets the Em2sRuntimeConfig Configuration key
    /// </summary>
    public static string Key => "Em2s";

    /// <summary>
    /// The time zone string info
    /// </summary>
    public string TimeZone { get; set; }

    /// <summary>
    /// The scheduler options
    /// </summary>
    public SchedulerOptions SchedulerOptions { get; set; }

    /// <summary>
    /// TimeZone used by EM2S
    /// </summary>
    public TimeZoneInfo TimeZoneInfo
    {
        get
        {
            if (timeZoneInfo is not null)
            {
                return timeZoneInfo;
            }

            // Empty, whitespace or "Local" use the host zone and "UTC" uses UTC,
            // case-insensitively; any other name is resolved through TimeZoneConverter, which
            // accepts both Windows and IANA ids.
            if (string.IsNullOrWhiteSpace(TimeZone))
            {
                return TimeZoneInfo.Local;
            }

            if (TimeZone.Equals("Local", StringComparison.OrdinalIgnoreCase))
            {
                return TimeZoneInfo.Local;
            }

            if (TimeZone.Equals("UTC", StringComparison.OrdinalIgnoreCase))
            {
                return TimeZoneInfo.Utc;
            }

            // An unknown zone name throws on each read because nothing is cached.
            return TZConvert.GetTimeZoneInfo(TimeZone);
        }
        set => timeZoneInfo = value;
    }

    /// <summary>
    /// Gets a value indicating whether the runtime is launched in a maintenance mode.
    /// </summary>
    public bool EnableMaintenanceState { get; set; } = false;

    /// <summary>
    /// Gets or sets the type of runtime.
    /// </summary>
    public RuntimeMode Mode { get; set; }

    /// <summary>
    /// Store info
    /// </summary>
    public DatabaseType DatabaseType { get; set; }

    /// <summary>
    /// The application identifier.
    /// </summary>
    public int ApplicationId { get; set; } = 1;

    /// <summary>
    /// The application logical name.
    /// </summary>
    public string ApplicationName { get; set; } = "EM2S";
    /// <summary>
    /// The dump graph options
    /// </summary>
    public DgmlOptions DumpGraphOptions { get; set; } = new();

    /// <summary>
    /// The execution options
    /// </summary>
    public ExecutionOptions ExecutionOptions { get; set; } = new();

    /// <summary>
    /// The entity types options.
    /// </summary>
    public ConfigurationOptions ConfigurationOptions { get; set; } = new();

    /// <summary>
    /// The time series options.
    /// </summary>
    public TimeSeriesManagerOptions TimeSeriesOptions { get; set; } = new();

    /// <summary>
    /// Maximum time accepted to stop the application
    /// </summary>
    public TimeSpan ShutdownTimeout { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Gets or sets the time to wait before to throw an exception at start-up if the store cannot be loaded.
    /// </summary>
    public TimeSpan MaxEntityStoreLoadingDelay { get; set; } = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Gets or sets the licensing options used to verify the license of EM2S It instance.
    /// </summary>
    public LicenseOptions LicenseOptions { get; set; } = new();

    /// <summary>
    /// The Acquisition Options.
    /// </summary>
    public AcquisitionOptions AcquisitionOptions { get; set; } = new();

    #endregion

}
