/*
 * Applies configuration versions to the running execution engine. The public entry points share a
 * semaphore with a single permit, so only one apply runs at a time. Each entry point picks a
 * version: one given by id, the current one, or the default simulation's or most recently closed
 * one. StartVersion then does the work: it warms the cache, closes an open version and creates its
 * successor, stops execution, loads the version into the default simulation and starts execution
 * again. Applying by id or the current version also publishes ConfigurationVersionAppliedEvent,
 * and writes an audit entry when a user is given, but only when StartVersion reports that the
 * version was loaded.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.VersionScope;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Runtime.Services;

internal class RuntimeVersionManager : IRuntimeVersionManager
{
    /// <summary>
    /// A shared result with no errors, used when no closing happens or when CloseCurrent returns
    /// null.
    /// </summary>
    private static readonly ConfigurationVersionValidationResults EmptyValidationResult = new(Array.Empty<ObjectValidationResults>(), Array.Empty<ObjectValidationError>());
    private readonly IOptions<CacheOptions> cacheOptions;
    private readonly IConfigurationVersionManager configurationVersionManager;
    private readonly IEm2sRuntimeInternal em2sRuntimeInternal;
    private readonly IExecutionManager executionManager;

    private readonly ILogger<RuntimeVersionManager> logger;

    /// <summary>
    /// Assigned only by the longer constructor overload.
    /// </summary>
    private readonly IConfigurationRepositoryCacheManager repositoryCacheManager;

    private readonly IRuntimeCurrentVersionManager runtimeCurrentVersionManager;
    private readonly ISimulationManager simulationManager;
    private readonly IInternalEventBus eventBus;

    private readonly IAuditLogService auditLogService;

    /// <summary>
    /// A single permit makes applies mutually exclusive. The permit is not reentrant, so the
    /// private helpers must never call back into ApplyAsync or ApplyLatestClosedVersionAsync.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

    /// <summary>
    /// This overload leaves repositoryCacheManager unassigned, and the overload below sets it.
    /// </summary>
    public RuntimeVersionManager(IConfigurationVersionManager configurationVersionManager,
                                 IExecutionManager executionManager,
                                 ISimulationManager simulationManager,
                                 ILogger<RuntimeVersionManager> logger,
                                 IOptions<CacheOptions> cacheOptions,
                                 IEm2sRuntimeInternal em2sRuntimeInternal,
                                 IRuntimeCurrentVersionManager runtimeCurrentVersionManager,
                                 IInternalEventBus eventBus,
                                 IAuditLogService auditLogService)
    {
        this.configurationVersionManager = configurationVersionManager;
        this.executionManager = executionManager;
        this.simulationManager = simulationManager;
        this.logger = logger;
        this.cacheOptions = cacheOptions;
        this.em2sRuntimeInternal = em2sRuntimeInternal;
        this.runtimeCurrentVersionManager = runtimeCurrentVersionManager;
        this.eventBus = eventBus;
        this.auditLogService = auditLogService;
    }

    public RuntimeVersionManager(IConfigurationVersionManager configurationVersionManager,
                                 IExecutionManager executionManager,
                                 ISimulationManager simulationManager,
                                 ILogger<RuntimeVersionManager> logger,
                                 IOptions<CacheOptions> cacheOptions,
                                 IEm2sRuntimeInternal em2sRuntimeInternal,
                                 IRuntimeCurrentVersionManager runtimeCurrentVersionManager,
                                 IConfigurationRepositoryCacheManager repositoryCacheManager,
                                 IInternalEventBus eventBus,
                                 IAuditLogService auditLogService) : this(configurationVersionManager,
                                                                          executionManager,
                                                                          simulationManager,
                                                                          logger,
                                                                          cacheOptions,
                                                                          em2sRuntimeInternal,
                                                                          runtimeCurrentVersionManager,
                                                                          eventBus,
                                                                          auditLogService)
    {
        this.repositoryCacheManager = repositoryCacheManager;
    }

    /// <summary>
    /// A null versionId applies the current version (creating one if none exists), and any other
    /// value applies that version by id.
    /// </summary>
    public async Task<ConfigurationVersionValidationResults> ApplyAsync(int? versionId = null,
                                                                        IProgress? progress = null,
                                                                        ConfigurationUser? user = null)
    {
        if (versionId != null)
        {
            logger.LogInformation("Applying version {VersionId} (waiting the semaphore to be released)",
                                  versionId);
        }
        else
        {
            logger.LogInformation("Applying current version (waiting the semaphore to be released)");
        }

        // The wait sits outside the try, so the finally block only releases a permit that was
        // actually taken.
        await semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            if (versionId != null)
            {
                return await ApplyVersionAsync(versionId.Value, progress, user);
            }

            return await ApplyCurrentVersionAsync(progress, user);
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                            "[ApplyAsync] Error occured");
            // The error is logged and then rethrown unchanged, so callers still see the original
            // exception.
            throw;
        }
        finally
        {
            semaphore.Release();
            logger.LogDebug("[ApplyAsync] Version manager semaphore released");
        }
    }

    /// <summary>
    /// Picks the default simulation's version first, then the closed version with the latest
    /// EndDate, then the current or a newly created version. Unlike the other apply paths, it
    /// neither publishes an event nor writes an audit entry.
    /// </summary>
    public async Task<ConfigurationVersionValidationResults>
        ApplyLatestClosedVersionAsync(IProgress? progress = null, ConfigurationUser? user = null)
    {
        logger.LogInformation("Applying latest closed version (waiting the semaphore to be released)");
        await semaphore.WaitAsync().ConfigureAwait(false);
        logger.LogInformation("Applying latest closed version");
        try
        {
            progress ??= Progress.None;
            ConfigurationVersion? latestClosedVersion = null;
            // This is null when there is no default simulation or it has no version id.
            var defaultVersionId = simulationManager.GetDefault()?.VersionId;

            if (defaultVersionId != null)
                latestClosedVersion = configurationVersionManager.Get(new ConfigurationVersionCriteria()
                                                                      {
                                                                          VersionId = defaultVersionId
                                                                      })
                                                                 .FirstOrDefault();

            // This runs only when the default lookup found nothing. For example, with EndDate
            // values t1 < t2 and one null, it picks the version ending at t2.
            latestClosedVersion ??= configurationVersionManager.Get(new ConfigurationVersionCriteria())
                                                               .Where(v => v.EndDate != null)
                                                               .OrderByDescending(v => v.EndDate)
                                                               .FirstOrDefault();

            if (latestClosedVersion != null)
            {
                // Result here is the tuple field from StartVersion, not a Task wait; the IsNew
                // flag is dropped.
                return StartVersion(latestClosedVersion, progress, user).Result;
            }

            var currentVersion = configurationVersionManager.GetCurrent() ?? CreateNewVersion();

            return StartVersion(currentVersion, progress, user).Result;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                            "[ApplyAsync] Error occured");
            throw;
        }
        finally
        {
            semaphore.Release();
            logger.LogDebug("[ApplyLatestClosedVersionAsync] Version manager semaphore released");
        }
    }

    /// <summary>
    /// Throws ConfigurationVersionNotFoundException for an unknown id. The event and audit entry
    /// follow only when StartVersion actually loaded the version, not when closing stopped it with
    /// validation errors.
    /// </summary>
    private async Task<ConfigurationVersionValidationResults> ApplyVersionAsync(int versionId,
                                                                                IProgress? progress = null,
                                                                                ConfigurationUser? user = null)
    {
        logger.LogInformation("Start applying version {VersionId}...",
                              versionId);
        progress ??= Progress.None;

        var version = configurationVersionManager.Get(new ConfigurationVersionCriteria()
                                                      {
                                                          VersionId = versionId
                                                      })
                                                 .FirstOrDefault();

        if (version == null)
        {
            throw new ConfigurationVersionNotFoundException();
        }

        var result = StartVersion(version, progress, user);

        if (result.IsNew)
        {
            await eventBus.PublishAsync(new ConfigurationVersionAppliedEvent(version));
            if (user is not null)
            {
                await auditLogService.LogForUserAsync(ConfigurationVersionAuditLogDefinitions.ConfigurationVersionStarted,
                                                      user.UserName,
                                                      version.Name);
            }
        }

        return result.Result;
    }

    /// <summary>
    /// Uses the current version, or creates one when GetCurrent returns null, then starts it like
    /// ApplyVersionAsync does.
    /// </summary>
    private async Task<ConfigurationVersionValidationResults> ApplyCurrentVersionAsync(IProgress? progress = null,
                                                                                       ConfigurationUser? user =
                                                                                           null)
    {
        logger.LogInformation("Start applying current version");
        progress ??= Progress.None;

        logger.LogInformation("Starting default version or creating a new one");

        var version = configurationVersionManager.GetCurrent() ?? CreateNewVersion();

        var result = StartVersion(version, progress, user);

        if (result.IsNew)
        {
            await eventBus.PublishAsync(new ConfigurationVersionAppliedEvent(version));
            if (user is not null)
            {
                // Only warning-type errors are counted, and only when HasWarnings is set. For
                // example, 3 errors of which 2 are warnings give 2.
                var errorsCount = result.Result.HasWarnings
                                     ? result.Result.Errors.Count(error =>
                                                                      error.Type ==
                                                                      ObjectValidationErrorType
                                                                          .Warning)
                                     : 0;
                // Read again after StartVersion, because closing creates a successor. The audit
                // entry therefore records both the applied version's name and the new current
                // version's name.
                var newVersion = configurationVersionManager.GetCurrent();
                await auditLogService.LogForUserAsync(ConfigurationVersionAuditLogDefinitions.ConfigurationVersionApplied,
                                                      user.UserName,
                                                      version.Name,
                                                      errorsCount,
                                                      newVersion.Name);
            }
        }

        return result.Result;
    }

    /// <summary>
    /// The new id is the largest existing id plus one, or 1 when no versions exist. For example,
    /// ids 1, 2 and 5 give "Version 6". Only the name uses this number; the object is created from
    /// the name alone.
    /// </summary>
    private ConfigurationVersion CreateNewVersion(bool warmCache = true)
    {
        logger.LogInformation("Creating new version");
        var existingVersions = configurationVersionManager.Get(new ConfigurationVersionCriteria());

        // Length is tested first because Max throws on an empty sequence.
        var newVersionId = (existingVersions.Length == 0
                                ? 0
                                : existingVersions.Max(v => v.Id)) +
                           1;

        logger.LogInformation("Creating version {VersionId}",
                              newVersionId);

        var configurationVersion = new ConfigurationVersion($"Version {newVersionId}");
        configurationVersionManager.Create(configurationVersion);

        // StartVersion passes false here because it transfers the closed version's cache to the
        // successor instead of warming it.
        if (warmCache && cacheOptions.Value.EnableCache)
        {
            var cacheWarmContext = new ConfigurationRepositoryCacheWarmContext(configurationVersion);
            repositoryCacheManager.Warm(cacheWarmContext);
        }

        logger.LogInformation("Version {VersionId} created",
                              newVersionId);

        return configurationVersion;
    }

    /// <summary>
    /// Returns IsNew false only when closing produced validation errors. In that case execution is
    /// left untouched and the caller skips the event and audit.
    /// </summary>
    private (ConfigurationVersionValidationResults Result, bool IsNew) StartVersion(ConfigurationVersion version,
                                                                                   IProgress? progress,
                                                                                   ConfigurationUser? user)
    {
        logger.LogInformation("Starting version {VersionId} - {VersionName} ({VersionDescription})...",
                              version.Id,
                              version.Name,
                              version.Description);

        if (cacheOptions.Value.EnableCache)
        {
            var cacheWarmContext = new ConfigurationRepositoryCacheWarmContext(version);
            repositoryCacheManager.Warm(cacheWarmContext);
        }

        var result = EmptyValidationResult;

        // A version without an EndDate is still open, so it is closed (which validates it) before
        // being loaded.
        if (version.EndDate == null)
        {
            logger.LogInformation("Closing version {VersionId}...",
                                  version.Id);

            var options = new ConfigurationVersionClosingOptions()
                          {
                              Progress = progress
                          };

            // A null closing result is treated as no errors.
            result = configurationVersionManager.CloseCurrent(options) ?? EmptyValidationResult;

            if (result.HasErrors)
            {
                logger.LogWarning("Version {VersionId} has {TotalErrors} validation errors and {TotalObjectErrors} object validation errors",
                                  version.Id,
                                  result.Errors.Count,
                                  result.ObjectsResults.Sum(or => or.Errors?.Sum(e => e.TotalNbError) ?? 0));

                return (result, false);
            }

            logger.LogInformation("Version {VersionId} closed",
                                  version.Id);

            // The successor becomes the new open version. Its cache comes from the transfer below
            // rather than a fresh warm.
            var newVersion = CreateNewVersion(warmCache: false);

            if (cacheOptions.Value.EnableCache)
            {
                repositoryCacheManager.TransferVersionCache(version,
                                                            user,
                                                            newVersion);
            }
        }

        try
        {
            Stopwatch stopwatch;

            // Execution is stopped only if it is running, so the first load after startup skips
            // this step.
            if (executionManager.IsStarted)
            {
                stopwatch = Stopwatch.StartNew();
                logger.LogInformation("Stopping execution...");
                executionManager.Stop();

                stopwatch.Stop();
                logger.LogInformation("Execution stopped in {DurationInMs} ms",
                                      stopwatch.ElapsedMilliseconds);
            }

            stopwatch = Stopwatch.StartNew();
            logger.LogInformation("Loading version {VersionId}...",
                                  version.Id);
            // The default simulation is pointed at this version, and the returned simulation is
            // what gets loaded.
            var simulation =
                simulationManager.UpdateDefault(new DefaultSimulationSettings(version));
            executionManager.LoadSimulation(simulation);
            stopwatch.Stop();
            logger.LogInformation("Version {VersionId} successfully loaded in {DurationInMs} ms",
                                  version.Id,
                                  stopwatch.ElapsedMilliseconds);

            stopwatch = Stopwatch.StartNew();
            logger.LogInformation("Starting execution...");
            executionManager.Start();
            stopwatch.Stop();
            logger.LogInformation("Execution started in {DurationInMs} ms",
                                  stopwatch.ElapsedMilliseconds);

            // Reached only after a successful start, so maintenance state is cleared only when
            // execution is running the new version.
            em2sRuntimeInternal.ResetMaintenanceState();
        }
        catch (Exception)
        {
            // Any failure while stopping, loading or starting marks the current version as -1 and
            // toggles maintenance before rethrowing. Closing and successor creation done above are
            // not undone.
            runtimeCurrentVersionManager.SetCurrentVersion(-1);
            em2sRuntimeInternal.ToggleMaintenanceState();
            throw;
        }

        // Also true when the version was already closed and only reloaded.
        return (result, true);
    }
}
