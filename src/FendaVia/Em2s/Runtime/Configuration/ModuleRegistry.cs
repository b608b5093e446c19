using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Encapsulate configuration steps for the runtime
/// </summary>
internal class ModuleRegistry : IModuleRegistry
{
    #region Fields

    /// <summary>
    /// Private and mutable; Modules exposes a live read-only view of it, so new registrations show
    /// up there without copying.
    /// </summary>
    private readonly Collection<ModuleInfo> modules = [];

    #endregion

    #region Constructors

    /// <summary>
    /// Creates a new instance of <see cref="ModuleRegistry"/>
    /// </summary>
    public ModuleRegistry()
    {
        Modules = new ReadOnlyCollection<ModuleInfo>(modules);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the registered modules
    /// </summary>
    public IReadOnlyCollection<ModuleInfo> Modules { get; }

    #endregion

    #region IModuleRegistry Implementation

    /// <summary>
    /// Register the specified module with the runtime
    /// </summary>
    /// <param name="name">A logical name. It must be unique</param>
    /// <param name="module">The module to be registered</param>
    /// <exception cref="ArgumentNullException">name or module are null</exception>
    /// <exception cref="InvalidOperationException">Two modules cannot have the same name. Duplicated module instances are not allowed</exception>
    public void RegisterModule(string name, IRuntimeModule module)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
        ValidationHelper.IsNotNull(module, nameof(module));

        // Built only to run the duplicate checks, and both checks run before adding so a rejected
        // module leaves the registry unchanged.
        var moduleToCheck = new ModuleInfo(name, module);

        CheckDuplicateModuleName(moduleToCheck);
        CheckModuleInstanceNotAlreadyRegistered(moduleToCheck);

        modules.Add(new ModuleInfo(name, module));
    }

    private void CheckDuplicateModuleName(ModuleInfo moduleInfo)
    {
        // Names are unique ignoring case, so "Alarms" and "alarms" clash.
        if (modules.Any(a => string.Equals(a.Name, moduleInfo.Name, StringComparison.InvariantCultureIgnoreCase)))
        {
            throw new InvalidOperationException($"A module with the name {moduleInfo.Name} was already registered");
        }
    }

    private void CheckModuleInstanceNotAlreadyRegistered(ModuleInfo moduleInfo)
    {
        // Compares by reference, so a second instance of the same module type under another name
        // is accepted.
        var registeredModule = modules.FirstOrDefault(a => moduleInfo.Instance == a.Instance);

        if (registeredModule is not null)
        {
            throw new InvalidOperationException(
                $"The module instance of {moduleInfo.Name} was already registered with the name {registeredModule.Name}." +
                $"Duplicate module instances are not allowed");
        }
    }
    #endregion
}
