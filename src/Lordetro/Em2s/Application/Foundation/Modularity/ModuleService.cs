using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

/// <summary>
/// The enabled modules, each created once from the definitions the modules providers give. The
/// licence check reads them through <see cref="IModuleService"/>.
/// </summary>
public sealed class ModuleService : IModuleService
{
    public ModuleService(IEnumerable<IModulesProvider> modulesProviders)
    {
        ValidationHelper.IsNotNull(modulesProviders, nameof(modulesProviders));

        Modules = modulesProviders.SelectMany(provider => provider.GetModules())
                                  .Select(CreateModule)
                                  .ToArray();
    }

    public IReadOnlyList<ModuleBase> Modules { get; }

    public IEnumerable<ModuleDescription> GetModules()
    {
        return Modules.Select(module => new ModuleDescription(module.Name, module.IgnoreLicenseCheck));
    }

    /// <summary>
    /// Registers every module on the runtime, which then calls it back with the other runtime
    /// modules.
    /// </summary>
    public void RegisterModules(Em2sRuntimeOptions runtime)
    {
        ValidationHelper.IsNotNull(runtime, nameof(runtime));

        foreach (ModuleBase module in Modules)
        {
            runtime.RegisterModule(module.Name, module);
        }
    }

    /// <summary>
    /// Lets every module add its services and feature registrations, in the order the modules
    /// were enabled.
    /// </summary>
    public void InitializeModules(RuntimeInitializationContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        foreach (ModuleBase module in Modules)
        {
            module.Initialize(context);
        }
    }

    private static ModuleBase CreateModule(ModuleDefinition definition)
    {
        var module = (ModuleBase)Activator.CreateInstance(definition.ModuleType)!;
        module.Name = definition.Name;

        return module;
    }
}
