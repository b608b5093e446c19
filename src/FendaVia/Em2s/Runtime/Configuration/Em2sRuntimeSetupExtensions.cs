/*
 * Bootstraps an empty configuration store: when no version exists it creates an initial version,
 * auto-configures it, closes it with validation and then opens a further version. Existing
 * versions leave the store untouched and yield WasCreated false.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Extension methods used to simplify the runtime configuration
/// </summary>
public static class Em2sRuntimeSetupExtensions
{
    internal static InitialVersionCreationResult CreateValidInitialVersion(this IConfigurationApplication application)
    {
        var wasCreated = false;
        var manager = application.GetService<IConfigurationVersionManager>();
        var versions = manager.Get(new ConfigurationVersionCriteria());
        var timeService = application.GetService<ITimeService>();

        if (versions.Length == 0)
        {
            // create a stage 0 before the autoconfigure
            var version = new ConfigurationVersion("Initial version", timeService.GetCurrentUtcTime())
            {
                Description = "Valid initial version"
            };

            manager.Create(version);

            // Runs while the initial version is the current open one, so the auto-configured
            // entities, all force-saved, go into it.
            manager.AutoConfigure(new AutoConfigurationOptions { ForceSaveAllEntities = true });
            
            var validationResult = manager.CloseCurrent(new ConfigurationVersionClosingOptions { SkipValidation = false });

            if (validationResult is not null)
            {
                // On validation errors the initial version's errors are returned and no further
                // version is opened, so WasCreated stays false.
                if (validationResult.HasErrors)
                {
                    return new InitialVersionCreationResult
                    {
                        WasCreated = wasCreated,
                        HasErrors = true,
                        Errors = validationResult.Errors,
                        ObjectsInErrors = validationResult.ObjectsResults
                    };
                }

                // WasCreated becomes true only after this second version is created; a null
                // closing result leaves it false.
                version = new ConfigurationVersion("Version 1");

                manager.Create(version);

                wasCreated = true;
            }
        }

        return new InitialVersionCreationResult { WasCreated = wasCreated };
    }
}
