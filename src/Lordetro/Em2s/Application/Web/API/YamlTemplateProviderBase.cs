using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace Lordetro.Em2s.Application.Web.API;

/// <summary>
/// Reads the YAML templates (*.yml, *.yaml) at the top of each file provider once, then picks the
/// template that best matches a descriptor.
/// </summary>
public abstract class YamlTemplateProviderBase<TTemplate, TFileProvider>
    where TTemplate : class
    where TFileProvider : IFileProvider
{
    private readonly IEnumerable<TFileProvider> fileProviders;
    private readonly Lazy<Task<IReadOnlyList<TTemplate>>> cache;

    protected YamlTemplateProviderBase(IEnumerable<TFileProvider> fileProviders, ILogger logger)
    {
        this.fileProviders = fileProviders;
        Logger = logger;
        cache = new Lazy<Task<IReadOnlyList<TTemplate>>>(LoadTemplatesAsync);
    }

    protected ILogger Logger { get; }

    protected Task PrepareCache() => cache.Value;

    /// <summary>
    /// The template with the highest score; a negative score rules a template out, and the first
    /// read wins a tie. Null when none is left.
    /// </summary>
    protected TTemplate? GetYamlTemplateFromCache(TemplateDescriptorContextBase context)
    {
        return cache.Value.Result
            .Select(template => (Template: template, Score: ComputeTemplateScore(template, context)))
            .Where(candidate => candidate.Score >= 0)
            .OrderByDescending(candidate => candidate.Score)
            .Select(candidate => candidate.Template)
            .FirstOrDefault();
    }

    /// <summary>
    /// Null when the file is not a template.
    /// </summary>
    protected abstract Task<TTemplate?> ToTemplateAsync(IFileInfo fileInfo);

    protected abstract int ComputeTemplateScore(TTemplate template, TemplateDescriptorContextBase context);

    private async Task<IReadOnlyList<TTemplate>> LoadTemplatesAsync()
    {
        var templates = new List<TTemplate>();

        foreach (var fileProvider in fileProviders)
        {
            var files = fileProvider.GetDirectoryContents(string.Empty)
                .Where(file => !file.IsDirectory && (file.Name.EndsWith(".yml", StringComparison.OrdinalIgnoreCase) || file.Name.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase)))
                .OrderBy(file => file.Name, StringComparer.Ordinal);

            foreach (var file in files)
            {
                if (await ToTemplateAsync(file) is { } template)
                {
                    templates.Add(template);
                }
            }
        }

        Logger.LogInformation("{Count} templates read", templates.Count);

        return templates;
    }
}
