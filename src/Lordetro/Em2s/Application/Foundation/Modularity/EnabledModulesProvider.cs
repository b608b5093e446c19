/*
 * Discovers module manifests (files matching *.manifest.json) under the executing assembly's
 * directory and under each configured location path. It keeps those whose names the catalog lists
 * as enabled and loads one module type per kept manifest through the modules loader. Each manifest
 * is read, checked and given a full assembly path, then filtered against the catalog, deduplicated
 * and loaded, in that order. The resulting definitions are computed once and kept in
 * enabledModules.
 */
namespace Lordetro.Em2s.Application.Foundation.Modularity;

using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

internal class EnabledModulesProvider : IModulesProvider
{
	private const string ManifestSearchPattern = "*.manifest.json";
	private readonly ILogger<EnabledModulesProvider> logger;

	private readonly ModularityOptions modularityOptions;
	private readonly IModulesCatalogProvider modulesCatalogProvider;
	private readonly IModulesLoader modulesLoader;
	private ModuleDefinition[]? enabledModules;

	public EnabledModulesProvider(IModulesLoader modulesLoader,
		IModulesCatalogProvider modulesCatalogProvider,
		IOptions<ModularityOptions> modularityOptions,
		ILogger<EnabledModulesProvider> logger)
	{
		modularityOptions.IsNotNull(nameof(modularityOptions));
		modularityOptions.Value.IsNotNull(nameof(modularityOptions.Value));
		this.modulesLoader = modulesLoader;
		this.modulesCatalogProvider = modulesCatalogProvider;
		this.modularityOptions = modularityOptions.Value;
		this.logger = logger;
	}

	public IEnumerable<ModuleDefinition> GetModules() =>
		enabledModules ??= GetEnabledModules();

	private static ModuleManifest DeserializeModuleManifest(string path)
	{
		// Reading happens outside the try, so file I/O errors propagate unwrapped, while a JSON
		// error or a null result is wrapped with the manifest path.
		string content = File.ReadAllText(path);
		string? directory = Path.GetDirectoryName(path)!;
		ModuleManifest manifest;

		try
		{
			manifest =
				JsonConvert.DeserializeObject<ModuleManifest>(content) ??
				throw new InvalidModuleManifestException("The deserialized module manifest is null");
		}
		catch (Exception ex)
		{
			throw new InvalidModuleManifestException($"Invalid module manifest: {path}", ex);
		}

		ValidateManifestAssembly(manifest);

		// The assembly is resolved relative to the manifest's own directory: a manifest in /mods/a
		// with Assembly "a.dll" points to /mods/a/a.dll.
		manifest.WithAssemblyPath(Path.Combine(directory, manifest.Assembly));
		return manifest;
	}

	private ModuleDefinition[] GetEnabledModules()
	{
		var manifests = new List<ModuleManifest>();

		List<string> modulesLocations = new List<string>
		{
			Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!
		};

		modulesLocations.AddRange(modularityOptions.ModulesLocationPaths);

		foreach (string modulesLocation in modulesLocations)
		{
			manifests.AddRange(LoadManifest(modulesLocation));
		}

		// FilterEnabledModules is lazy, and ToList runs it here, which is when the catalog is
		// fetched and unknown modules raise.
		manifests = FilterEnabledModules(manifests).ToList();

		var definitions = new List<ModuleDefinition>();
		var loadedManifests = new List<ModuleManifest>();

		// Manifests whose assembly file is missing passed the catalog filter, so their module
		// counts as known, but they are skipped here without error.
		foreach (ModuleManifest moduleManifest in manifests.Where(m => m.AssemblyFileExist))
		{
			logger.LogInformation(
				"Loading module '{ModuleName}' with assembly '{Assembly}' and CLR Type '{ClrTypeFullName}' from '{AssemblyFilePath}'...",
				moduleManifest.Name, moduleManifest.Assembly, moduleManifest.ClrTypeFullName,
				moduleManifest.AssemblyFilePath);

			// A manifest equal to one already loaded is logged and skipped, so the first one in
			// catalog order, then location order, wins.
			ModuleManifest? duplicateManifest = loadedManifests.SingleOrDefault(m => m.Equals(moduleManifest));
			if (duplicateManifest != null)
			{
				logger.LogWarning(
					"Module '{ModuleName}' with assembly '{Assembly}' and CLR Type '{ClrTypeFullName}' was already loaded from '{AssemblyFilePath}'",
					moduleManifest.Name, moduleManifest.Assembly, moduleManifest.ClrTypeFullName,
					duplicateManifest.AssemblyFilePath);

				continue;
			}

			Type moduleType = LoadModule(moduleManifest);
			var module = new ModuleDefinition(moduleManifest.Name!, moduleType);
			definitions.Add(module);
			loadedManifests.Add(moduleManifest);
		}

		return definitions.ToArray();
	}

	private IEnumerable<ModuleManifest> FilterEnabledModules(List<ModuleManifest> modulesManifests)
	{
		ModulesCatalog catalog = AsyncHelper.RunSynchronously(() => modulesCatalogProvider.GetAsync());
		var unknownModules = new List<ModuleInfo>();

		// Names match case-insensitively, and manifests for modules the catalog does not list are
		// never yielded, so they are ignored.
		foreach (ModuleInfo module in catalog.EnabledModules)
		{
			ModuleManifest[] found =
				modulesManifests.Where(x => string.Equals(module.Name, x.Name, StringComparison.OrdinalIgnoreCase))
					.ToArray();

			if (found.Length == 0)
			{
				unknownModules.Add(module);
			}
			else
			{
				foreach (ModuleManifest moduleManifest in found)
				{
					yield return moduleManifest;
				}
			}
		}

		// This check runs after every catalog entry is processed, so the exception names all
		// unknown modules at once and the whole enumeration fails.
		if (unknownModules.Count > 0)
		{
			throw new UnknownModulesException(unknownModules);
		}
	}

	private ModuleManifest[] LoadManifest(string modulesLocation)
	{
		if (!Directory.Exists(modulesLocation))
		{
			logger.LogWarning("The module location '{ModulesLocation}' does not exist",
				modulesLocation);
			return Array.Empty<ModuleManifest>();
		}

		// The search includes subdirectories, and any manifest that fails deserialization or
		// validation aborts loading for all locations.
		string[] manifestPaths = Directory.GetFiles(modulesLocation, ManifestSearchPattern, SearchOption.AllDirectories);
		var manifests = new List<ModuleManifest>();

		foreach (string path in manifestPaths)
		{
			ModuleManifest moduleManifest = DeserializeModuleManifest(path);
			// The assembly path is checked for every manifest (when it is read). Name and type are
			// validated only when the assembly file exists.

			if (!moduleManifest.AssemblyFileExist)
			{
				logger.LogWarning("The assembly file '{AssemblyFilePath}' was not found",
					moduleManifest.AssemblyFilePath);
				manifests.Add(moduleManifest);
			}
			else
			{
				ValidateManifest(moduleManifest);
				manifests.Add(moduleManifest);
			}
		}

		return manifests.ToArray();
	}

	private static void ValidateManifestAssembly(ModuleManifest moduleManifest)
	{
		// The ".dll" suffix check is case-sensitive, so "A.DLL" is rejected.
		if (string.IsNullOrWhiteSpace(moduleManifest.Assembly) || !moduleManifest.Assembly.EndsWith(".dll"))
		{
			throw new InvalidModuleManifestException(
				$"Invalid assembly path: '{moduleManifest.Assembly}'.");
		}
	}

	private void ValidateManifest(ModuleManifest moduleManifest)
	{
		if (string.IsNullOrWhiteSpace(moduleManifest.Name) ||
		    !Regex.IsMatch(moduleManifest.Name, @"^[a-zA-Z\d-_]+$"))
		{
			throw new InvalidModuleManifestException(
				$"Invalid module name: '{moduleManifest.Name}'. Only Letters, Numbers, Underscores and Hyphens are accepted");
		}

		// A type name such as "Sample.Module" passes, while a blank one or one with a space, such
		// as "Sample Module", is rejected.
		if (string.IsNullOrWhiteSpace(moduleManifest.ClrTypeFullName) || moduleManifest.ClrTypeFullName.Contains(" "))
		{
			throw new InvalidModuleManifestException(
				$"Invalid CLR Type full name: '{moduleManifest.ClrTypeFullName}'.");
		}
	}

	private Type LoadModule(ModuleManifest manifest)
	{
		Type[] loadedTypes = modulesLoader.LoadModulesFromAssembly(manifest.AssemblyFilePath);
		// The match on FullName is exact and case-sensitive, and SingleOrDefault throws
		// InvalidOperationException if several loaded types share it.
		Type? moduleType = loadedTypes.SingleOrDefault(t => t.FullName == manifest.ClrTypeFullName);

		if (moduleType == null)
		{
			throw new InvalidModuleManifestException(
				$"The CLR Type full name '{manifest.ClrTypeFullName}' was not found in assembly {manifest.AssemblyFilePath}");
		}

		return moduleType;
	}
}
