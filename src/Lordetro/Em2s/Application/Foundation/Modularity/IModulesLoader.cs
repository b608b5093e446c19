using System;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

/// <summary>
/// The component used to load modules.
/// </summary>
public interface IModulesLoader
{
    /// <summary>
    /// Get all the modules in the assembly whose path is given as input.
    /// </summary>
    Type[] LoadModulesFromAssembly(string assemblyPath);
}
