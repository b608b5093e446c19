/*
 * Closes the current configuration version with validation and auto-configuration turned off,
 * reporting to the given progress, or to Progress.None when none is passed. A null result from
 * CloseCurrent is replaced by the shared empty validation result, so callers always get a non-null
 * value.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Configuration.Common;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.Metrics;

namespace Lordetro.Em2s.Application;

public static class StatelessExecutionVersionManagerExtensions
{
    public static ConfigurationVersionValidationResults CloseCurrentVersionWithoutValidationAndAutoConfiguration(this IConfigurationVersionManager configurationVersionManager, IProgress? progress = null)
    {
        var options = new ConfigurationVersionClosingOptions
        {
            Progress = progress ?? Progress.None,
            SkipValidation = true,
            DisableAutoConfiguration = true
        };

        return configurationVersionManager.CloseCurrent(options)
            ?? StatelessExecutionVersionManager.EmptyValidationResult;
    }
}
