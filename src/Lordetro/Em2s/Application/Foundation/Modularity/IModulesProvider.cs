using System.Collections.Generic;

using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

/// <summary>
/// Provides data about modules.
/// </summary>
public interface IModulesProvider
{
    /// <summary>
    /// The sequence may be evaluated lazily, so materialise it before enumerating twice.
    /// </summary>
    IEnumerable<ModuleDefinition> GetModules();
}
