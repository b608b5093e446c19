/*
 * Applies a configuration version and starts the default simulation on it. ApplyAsync picks the
 * requested version, or the open one when no id is given. An open version is closed without
 * validation, a new version is created after it, and the default simulation is restarted on the
 * closed version; an already closed version is just started. All work is synchronous and wrapped
 * in completed tasks.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Configuration.Common;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.Metrics;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application;

internal class StatelessExecutionVersionManager : IExecutionVersionManager
{
    private readonly IOptions<CacheOptions> cacheOptions;

    private readonly IConfigurationVersionManager configurationVersionManager;
    private readonly ConfigurationVersionRuntimeService configurationVersionRuntimeService;
    private readonly ILogger<StatelessExecutionVersionManager> logger;
    /// <summary>
    /// Stays null when the constructor without a cache manager is used; cache warming is then
    /// skipped even if caching is enabled.
    /// </summary>
    private readonly IConfigurationRepositoryCacheManager? repositoryCacheManager;
    private readonly ISimulationManager simulationManager;
    private readonly ConfigurationToolInstrumentation configurationToolInstrumentation;
    /// <summary>
    /// Shared result with no object results and no errors. It is returned when no version was
    /// closed, and by CloseCurrentVersionWithoutValidationAndAutoConfiguration when closing yields
    /// null.
    /// </summary>
    internal static readonly ConfigurationVersionValidationResults EmptyValidationResult = new ConfigurationVersionValidationResults(Array.Empty<ObjectValidationResults>(), Array.Empty<ObjectValidationError>());
    
    public StatelessExecutionVersionManager(IConfigurationVersionManager configurationVersionManager, ISimulationManager simulationManager, ILogger<StatelessExecutionVersionManager> logger, IOptions<CacheOptions> cacheOptions, ConfigurationVersionRuntimeService configurationVersionRuntimeService, ConfigurationToolInstrumentation configurationToolInstrumentation)
    {
        this.configurationVersionManager = configurationVersionManager;
        this.simulationManager = simulationManager;
        this.logger = logger;
        this.cacheOptions = cacheOptions;
        this.configurationVersionRuntimeService = configurationVersionRuntimeService;
        this.configurationToolInstrumentation = configurationToolInstrumentation;
    }
    
    public StatelessExecutionVersionManager(IConfigurationVersionManager configurationVersionManager, ISimulationManager simulationManager, ILogger<StatelessExecutionVersionManager> logger, IOptions<CacheOptions> cacheOptions, IConfigurationRepositoryCacheManager repositoryCacheManager, ConfigurationVersionRuntimeService configurationVersionRuntimeService, ConfigurationToolInstrumentation configurationToolInstrumentation)
        : this(configurationVersionManager, simulationManager, logger, cacheOptions, configurationVersionRuntimeService, configurationToolInstrumentation)
    {
        this.repositoryCacheManager = repositoryCacheManager;
    }

    public Task<ConfigurationVersionValidationResultsDto> ApplyAsync(ConfigurationVersionApplicationContext context)
    {
        var version = this.GetConfigurationVersionToClose(context);

        // Throws before any state changes, with a message naming the requested id when one was
        // given.
        ThrowIfNoClosableVersionFound(context, version);

        // Only an open version, one with no EndDate, goes through closing and creation; for
        // example, requesting an older closed version skips straight to the else branch.
        if (VersionShouldBeClosed(version))
        {
            var versionActivationStopWatch = new Stopwatch();
            versionActivationStopWatch.Start();
            this.logger.LogInformation("Closing version {VersionId}...", version!.Id);
            // Validation and auto-configuration are skipped here; the returned results are still
            // passed on to instrumentation and to the caller.
            var validationResult = this.configurationVersionManager.CloseCurrentVersionWithoutValidationAndAutoConfiguration();
            this.logger.LogInformation("Version {VersionId} closed", version.Id);

            this.CreateNewVersion();
            // The default simulation is pointed at the version that was just closed, not at the
            // one created above.
            this.StartDefaultSimulation(version);
            var results = new ConfigurationVersionValidationResultsDto(validationResult);

            versionActivationStopWatch.Stop();

            // Timing spans closing, creation and the runtime restart; the other branch records
            // nothing.
            this.configurationToolInstrumentation.EndOfVersionApplication(
                context.GetUsernameOrDefault(),
                versionActivationStopWatch.Elapsed.TotalMilliseconds,
                validationResult);

            return Task.FromResult(results);
        }
        else
        {
            // No new version is created, and the result is the empty validation result below.
            this.StartDefaultSimulation(version);
        }

        return Task.FromResult(new ConfigurationVersionValidationResultsDto(EmptyValidationResult));
    }

    public Task<ConfigurationVersion?> GetRunningVersionAsync()
    {
        var defaultSimulation = this.simulationManager.GetDefault();
        var criteria = new ConfigurationVersionCriteria { VersionId = defaultSimulation.VersionId };

        // Returns null when no version matches the default simulation's VersionId.
        return Task.FromResult(this.configurationVersionManager.Get(criteria).FirstOrDefault());
    }

    private static void ThrowIfNoClosableVersionFound(ConfigurationVersionApplicationContext context, ConfigurationVersion? version)
    {
        if (version is null)
        {
            if (context.VersionId != null)
            {
                throw new InvalidOperationException($"The configuration version {context.VersionId} was not found");
            }
            else
            {
                throw new InvalidOperationException("No current version (with EndDate == null) found in database");
            }
        }
    }

    private static bool VersionShouldBeClosed(ConfigurationVersion version)
    {
        // the version should be closed if and only if it's the "current" (ie with EndDate == null) one, it won't be closed otherwise
        return version.EndDate == null;
    }

    private void CreateNewVersion()
    {
        this.logger.LogInformation("Creating new version");
        var allVersions = this.configurationVersionManager.Get(new ConfigurationVersionCriteria());
        // The next id is one past the highest existing id, or 1 when there are none; for example,
        // ids 1, 2 and 5 give "Version 6". Only the name uses this number.
        var nextId = (allVersions.Length == 0 ? 0 : allVersions.Max(v => v.Id)) + 1;
        this.logger.LogInformation("Creating version {VersionId}", nextId);
        var version = new ConfigurationVersion($"Version {nextId}");
        this.configurationVersionManager.Create(version);

        // Warms the repository cache for the new version only when caching is enabled and a cache
        // manager was injected.
        if (this.cacheOptions.Value.EnableCache)
        {
            var context = new ConfigurationRepositoryCacheWarmContext(version, null);
            this.repositoryCacheManager?.Warm(context);
        }

        this.logger.LogInformation("Version {VersionId} created", nextId);
    }

    private ConfigurationVersion? GetConfigurationVersionToClose(ConfigurationVersionApplicationContext context)
    {
        if (context.VersionId.HasValue)
        {
            // Returns null when the id is unknown, which ThrowIfNoClosableVersionFound turns into
            // an error.
            return this.configurationVersionManager.Get(new ConfigurationVersionCriteria { VersionId = context.VersionId }).FirstOrDefault();
        }

        return this.configurationVersionManager.GetCurrent(); // return the version with EndDate == null
    }

    private void StartDefaultSimulation(ConfigurationVersion version)
    {
        // Updates the default first and then reads it back, so the runtime starts on the
        // simulation the manager builds from these settings.
        this.simulationManager.UpdateDefault(new DefaultSimulationSettings(version));
        var simulation = this.simulationManager.GetDefault();
        this.configurationVersionRuntimeService.StartConfigurationVersion(simulation);
    }
}
