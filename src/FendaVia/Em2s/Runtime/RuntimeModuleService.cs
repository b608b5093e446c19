using FendaVia.Em2s.Runtime.Configuration;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// The modules registered on the runtime options, each one subject to the licence.
/// </summary>
internal class RuntimeModuleService(RegisteredModules registeredModules) : IModuleService
{
    public IEnumerable<ModuleDescription> GetModules()
    {
        return registeredModules.Select(module => new ModuleDescription(module.Name, false));
    }
}
