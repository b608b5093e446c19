/*
 * Holds a copy of the enabled module entries and answers, by case-insensitive name, whether a
 * module definition or name is among them; the parameterless constructor yields an empty catalog
 * in which nothing is enabled.
 */
using System;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

public class ModulesCatalog
{
	public ModulesCatalog() =>
		EnabledModules = new List<ModuleInfo>();

	public ModulesCatalog(IEnumerable<ModuleInfo> modules) =>
		EnabledModules = new List<ModuleInfo>(modules);

	public IReadOnlyList<ModuleInfo> EnabledModules { get; }

	public bool IsEnabled(ModuleDefinition moduleDefinition) =>
		EnabledModules.Any(m => string.Equals(m.Name, moduleDefinition.Name, StringComparison.OrdinalIgnoreCase));

	public bool IsEnabled(string moduleName) =>
		EnabledModules.Any(m => string.Equals(m.Name, moduleName, StringComparison.OrdinalIgnoreCase));
}
