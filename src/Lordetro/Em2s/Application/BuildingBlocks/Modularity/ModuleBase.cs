using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

/// <summary>
/// An application module loaded from its manifest. It is created once at the start, adds its
/// services and feature registrations to the start's <see cref="RuntimeInitializationContext"/>,
/// and is registered on the runtime, which calls it back as any runtime module.
/// </summary>
public abstract class ModuleBase : RuntimeModuleBase
{
    /// <summary>
    /// The name the manifest gives the module.
    /// </summary>
    public string Name { get; internal set; } = string.Empty;

    /// <summary>
    /// A module that is part of every licence, so the licence check does not look for it.
    /// </summary>
    public virtual bool IgnoreLicenseCheck => false;

    public virtual void Initialize(RuntimeInitializationContext context)
    {
    }
}
