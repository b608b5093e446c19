/*
 * Adapts the execution version manager to the runtime version manager interface. Each apply call
 * packs its arguments into a ConfigurationVersionApplicationContext, awaits
 * IExecutionVersionManager.ApplyAsync and converts the internal validation results into the
 * service object form.
 */
using Lordetro.Em2s.Configuration.Common;
using Lordetro.Em2s.Configuration.Services;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Runtime.Services;

namespace Lordetro.Em2s.Application;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "This class is just a wrapper")]
internal class StatelessRuntimeVersionManager : IRuntimeVersionManager
{
    private readonly IExecutionVersionManager executionVersionManager;

    public StatelessRuntimeVersionManager(IExecutionVersionManager executionVersionManager)
    {
        this.executionVersionManager = executionVersionManager;
    }

    /// <summary>
    /// versionId, progress and user are all optional and are passed through unchanged, nulls
    /// included.
    /// </summary>
    public async Task<ConfigurationVersionValidationResults> ApplyAsync(int? versionId = null, IProgress? progress = null, ConfigurationUser? user = null)
    {
        var context = new ConfigurationVersionApplicationContext
        {
            VersionId = versionId,
            Progress = progress,
            User = user,
        };

        ConfigurationVersionValidationResultsInternal validationResult = await executionVersionManager.ApplyAsync(context);
        return validationResult.ToServiceObject();
    }

    /// <summary>
    /// This is ApplyAsync with VersionId fixed to null, so calling ApplyAsync without a version id
    /// builds the same context and gives the same result.
    /// </summary>
    public async Task<ConfigurationVersionValidationResults> ApplyLatestClosedVersionAsync(IProgress? progress = null, ConfigurationUser? user = null)
    {
        var context = new ConfigurationVersionApplicationContext
        {
            VersionId = null,
            Progress = progress,
            User = user,
        };

        ConfigurationVersionValidationResultsInternal validationResult = await executionVersionManager.ApplyAsync(context);
        return validationResult.ToServiceObject();
    }
}
