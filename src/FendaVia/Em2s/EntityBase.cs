using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

/// <summary>
/// Base of the entity types that modules define; the runtime hands each loaded entity its
/// application, then initializes it once every entity of the version is in the store.
/// </summary>
public abstract class EntityBase : IEntityBase
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? Mnemonic { get; set; }

    protected IEm2sServiceProvider? ServiceProvider { get; private set; }

    public void SetServiceProvider(IEm2sServiceProvider serviceProvider)
    {
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

        ServiceProvider = serviceProvider;
    }

    public void StartInitialization(ISimulationLoadingContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        OnInitialize(context);
    }

    protected virtual void OnInitialize(ISimulationLoadingContext context)
    {
    }

    internal void Validate(IConfigurationVersionObjectValidationContext context)
    {
        OnValidate(context);
    }

    /// <summary>
    /// Checks what data annotations on the properties cannot express; runs after them when the
    /// entity's version is validated.
    /// </summary>
    protected virtual void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
    }
}
