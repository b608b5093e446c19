using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

/// <summary>
/// Implementation of <see cref="IModulesCatalogProvider"/> that reads the module names from configuration settings.
/// </summary>
public class AppSettingsModulesCatalogProvider : IModulesCatalogProvider
{
    private readonly ModuleInfo[] moduleInfos;

    /// <summary>
    /// Initializes a new instance of the <see cref="AppSettingsModulesCatalogProvider"/> class.
    /// </summary>
    /// <param name="options">The options containing the module names.</param>
    public AppSettingsModulesCatalogProvider(IOptions<ModularityOptions> options)
    {
        // Throws through ValidationHelper if the options, their value or the module list is null.
        ValidationHelper.IsNotNull(options, nameof(options));
        ValidationHelper.IsNotNull(options.Value, nameof(options.Value));
        ValidationHelper.IsNotNull(options.Value.Modules, nameof(options.Value.Modules));

        // Names are trimmed before blank ones are removed and duplicates collapsed, so " A" and
        // "A" become a single module. The comparison is case-sensitive, so "a" and "A" stay
        // separate. The order of first appearance is kept.
        this.moduleInfos = options.Value.Modules
                                      .Select(name => name.Trim())
                                      .Where(name => !string.IsNullOrWhiteSpace(name))
                                      .Distinct()
                                      .Select(name => new ModuleInfo(name))
                                      .ToArray();
    }

    /// <summary>
    /// Gets the catalog of modules read from the configuration settings.
    /// </summary>
    /// <returns>A <see cref="ModulesCatalog"/> containing the configured modules.</returns>
    public Task<ModulesCatalog> GetAsync()
    {
        // The catalog is fixed at construction, so configuration changes made afterwards are not
        // seen.
        return Task.FromResult(new ModulesCatalog(this.moduleInfos));
    }
}
