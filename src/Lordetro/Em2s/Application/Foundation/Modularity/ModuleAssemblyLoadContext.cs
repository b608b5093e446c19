/*
 * Loads a module assembly into its own load context. Each dependency is resolved from the host's
 * default context when that succeeds, and otherwise from the paths the module's dependency
 * resolver reports.
 */
namespace Lordetro.Em2s.Application.Foundation.Modularity;

using System.Reflection;
using System.Runtime.Loader;
using Microsoft.Extensions.Logging;

internal class ModuleAssemblyLoadContext : AssemblyLoadContext
{
	private readonly string moduleAssemblyPath;

	private readonly AssemblyDependencyResolver resolver;
	private readonly ILogger? logger;

	public ModuleAssemblyLoadContext(string moduleAssemblyPath, ILogger? logger = null)
	{
		this.moduleAssemblyPath = moduleAssemblyPath;
		resolver = new AssemblyDependencyResolver(moduleAssemblyPath);
		this.logger = logger;
	}

	public Assembly Load()
	{
		// The name comes from the file name: /mods/Sample.Module.dll gives "Sample.Module", and
		// the Load override below resolves it to a path.
		var assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(moduleAssemblyPath));
		return LoadFromAssemblyName(assemblyName);
	}

	protected override Assembly? Load(AssemblyName assemblyName)
	{
		if (LoadHostApplicationAssembly(assemblyName))
		{
			logger?.LogDebug("[ALC] Assembly {Name} loaded from the host application", assemblyName.FullName);
			// Returning null makes the runtime use the default context's copy, so the module
			// shares those types with the host.
			return null;
		}

		string? assemblyPath = resolver.ResolveAssemblyToPath(assemblyName);
		if (assemblyPath != null)
		{
			Assembly assembly = LoadFromAssemblyPath(assemblyPath);
			logger?.LogDebug("[ALC] Assembly {Name} loaded from assembly path {AssemblyPath}",
				assemblyName.FullName, assemblyPath);

			return assembly;
		}

		logger?.LogDebug(
			"[ALC] Assembly {Name} not loaded (assembly resolver returned a null assembly path)",
			assemblyName.FullName);

		return null;
	}

	private bool LoadHostApplicationAssembly(AssemblyName assemblyName)
	{
		try
		{
			Default.LoadFromAssemblyName(assemblyName);
			return true;
		}
		catch
		{
			return false;
		}
	}
}
