namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Represents a module for the loading of the runtime
/// </summary>
internal class ModuleInfo
{
    /// <summary>
    /// Creates a new instance of <see cref="ModuleInfo"/>
    /// </summary>
    /// <param name="name">The name of the module</param>
    /// <param name="instance">The instance of the <see cref="IRuntimeModule"/>to be registered</param>
    public ModuleInfo(string name, IRuntimeModule instance)
    {
        // A name and an instance are both required; the registry relies on them to find
        // duplicates.
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
        ValidationHelper.IsNotNull(instance, nameof(instance));

        Name = name;
        Instance = instance;
    }

    /// <summary>
    /// The name of the module
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The instance of the <see cref="IRuntimeModule"/>
    /// </summary>
    public IRuntimeModule Instance { get; }
}
