namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Holds the list of modules declared in the application.
/// </summary>
internal interface IModuleRegistry
{
    /// <summary>
    /// Read-only view of the modules declared in the application.
    /// </summary>
    IReadOnlyCollection<ModuleInfo> Modules { get; }

    /// <summary>
    /// Registers the module <paramref name="module"/>.
    /// </summary>
    void RegisterModule(string name, IRuntimeModule module);
}
