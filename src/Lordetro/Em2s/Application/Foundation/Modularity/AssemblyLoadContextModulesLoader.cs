/*
 * Loads a module assembly from a file path into its own ModuleAssemblyLoadContext and returns
 * every public, non-abstract type in it that derives from ModuleBase. A missing file raises
 * FileNotFoundException before any load is tried. An assembly with no such types yields an empty
 * array and a logged warning rather than an error.
 */
using System.Reflection;
using Microsoft.Extensions.Options;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

/// <summary>
/// Implementation of the module loader.
/// </summary>
/// <param name="logger">The logger</param>
/// <param name="modularityOptions">The modularity options.</param>
internal class AssemblyLoadContextModulesLoader(ILogger<AssemblyLoadContextModulesLoader> logger, IOptions<ModularityOptions> modularityOptions) : IModulesLoader
{
    private readonly ILogger<AssemblyLoadContextModulesLoader> logger = logger;
    private readonly ModularityOptions modularityOptions = modularityOptions.Value;

    /// <inheritdoc/>
    public Type[] LoadModulesFromAssembly(string assemblyPath)
    {
        if (!File.Exists(assemblyPath))
        {
            throw new FileNotFoundException("The assembly was not found at the specified location", assemblyPath);
        }

        // The loader's logger is passed to the load context only when
        // EnableAssemblyLoadContextDebugLogs is set; otherwise the context receives null.
        var moduleAssemblyLoadContext = new ModuleAssemblyLoadContext(assemblyPath, modularityOptions.EnableAssemblyLoadContextDebugLogs ? this.logger : null);
        var assembly = moduleAssemblyLoadContext.Load();

        var moduleTypes = assembly.GetExportedTypes()
            .Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(ModuleBase))).ToArray();

        if (moduleTypes.Length == 0)
        {
            this.logger.LogWarning("No modules types (inheriting from ModuleBase) found in assembly {AssemblyPath}", assemblyPath);
        }

        return moduleTypes;
    }
}
