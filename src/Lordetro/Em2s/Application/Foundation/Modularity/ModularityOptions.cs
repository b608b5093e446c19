namespace Lordetro.Em2s.Application.Foundation.Modularity;

public class ModularityOptions
{
	public const string Key = "Modularity";

	private const string BuildConfigurationToken = "$(Configuration)";
	private ICollection<string> modules = Array.Empty<string>();
	private ICollection<string> modulesLocationPaths = Array.Empty<string>();

	/// <summary>
	///     Enabled modules.
	///     Example: Module1, Module2, Module3, Module4
	/// </summary>
	public string? EnabledModules { get; set; }

	/// <summary>
	///     Modules locations.
	///     Example: ../Modules/Module1/bin/Release/net8.0, /Modules//Module2/bin/Release/net8.0
	/// </summary>
	public string? ModulesLocations { get; set; }

	public string[] Modules
	{
		get
		{
			string[] definedEnabledModules = GetDefinedEnabledModules();
			return definedEnabledModules.Length == 0 ? modules.ToArray() : definedEnabledModules;
		}
		set => modules = value;
	}

	public string[] ModulesLocationPaths
	{
		get
		{
			string[] modulesLocationPaths = GetDefinedModulesLocationPaths();
			return modulesLocationPaths.Length == 0
				? this.modulesLocationPaths
					.Select(p => p.Replace(BuildConfigurationToken, GetConfigurationName()).Trim()).ToArray()
				: modulesLocationPaths;
		}
		set => this.modulesLocationPaths = value;
	}

	public bool EnableAssemblyLoadContextDebugLogs { get; set; }

	private static string GetConfigurationName()
	{
#if DEBUG
		return "Debug";
#else
		return "Release";
#endif
	}

	private string[] GetDefinedEnabledModules() =>
		string.IsNullOrWhiteSpace(EnabledModules)
			? Array.Empty<string>()
			: EnabledModules
				.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Where(a => !string.IsNullOrWhiteSpace(a))
				.ToArray();

	private string[] GetDefinedModulesLocationPaths() =>
		string.IsNullOrWhiteSpace(ModulesLocations)
			? Array.Empty<string>()
			: ModulesLocations
				.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Replace(BuildConfigurationToken, GetConfigurationName()).Trim())
				.Where(p => !string.IsNullOrWhiteSpace(p))
				.ToArray();
}
