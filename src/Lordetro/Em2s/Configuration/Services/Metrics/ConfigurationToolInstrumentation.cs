/*
 * Records how long each configuration version application took, in milliseconds, on a histogram of
 * its own meter. Each sample is tagged with the asking user's name and with whether validation
 * found errors.
 */
using System.Diagnostics.Metrics;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Services.Metrics;

/// <summary>
/// Metrics of the configuration tool. Registered as a DI singleton.
/// </summary>
public class ConfigurationToolInstrumentation
{
    private const string MeterName = "Lordetro.Em2s.Configuration";

    private readonly Histogram<double> versionApplicationDuration;

    public ConfigurationToolInstrumentation(IMeterFactory meterFactory)
    {
        var meter = meterFactory.Create(MeterName);
        versionApplicationDuration = meter.CreateHistogram<double>("em2s.configuration.version_application.duration", "ms", "Duration of a configuration version application");
    }

    public void EndOfVersionApplication(string username, double elapsedMilliseconds, ConfigurationVersionValidationResults results)
    {
        // Each distinct user name adds its own tag series; for example, two users with both
        // has_errors values give up to four series.
        versionApplicationDuration.Record(elapsedMilliseconds,
            new KeyValuePair<string, object?>("user", username),
            new KeyValuePair<string, object?>("has_errors", results.HasErrors));
    }
}
