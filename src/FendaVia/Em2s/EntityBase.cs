using System.Collections;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

/// <summary>
/// Base of the entity types that modules define; the runtime hands each loaded entity its
/// application, then initializes it once every entity of the version is in the store.
/// </summary>
public abstract class EntityBase : IEntityBase, IObjectBase, IJsonOnDeserialized
{
    private EntityBase? owner;

    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? Mnemonic { get; set; }

    /// <summary>
    /// The entity this one is placed under in the hierarchies, stored as a reference to it.
    /// </summary>
    public EntityReference<EntityBase>? ParentReference { get; set; }

    [JsonIgnore]
    public EntityBase? Parent
    {
        get => ParentReference?.Instance;
        set => ParentReference = value is null ? null : new EntityReference<EntityBase>(value);
    }

    /// <summary>
    /// Labels by which hierarchy queries select entities.
    /// </summary>
    public List<string> Tags { get; set; } = [];

    /// <summary>
    /// The properties other modules attach to this entity; kept in memory only.
    /// </summary>
    [JsonIgnore]
    public Collection<AttachedProperty> AttachedProperties { get; } = [];

    protected IEm2sServiceProvider? ServiceProvider { get; private set; }

    /// <summary>
    /// The entity at the top of those embedding this one, read back from the store; the entity
    /// itself when it is not embedded in another.
    /// </summary>
    public object GetRoot()
    {
        return owner?.GetRoot() ?? this;
    }

    public void SetServiceProvider(IEm2sServiceProvider serviceProvider)
    {
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

        ServiceProvider = serviceProvider;
    }

    /// <summary>
    /// Resolves the references the entity holds by identifier against the entities being loaded,
    /// then lets the entity initialize itself.
    /// </summary>
    public void StartInitialization(ISimulationLoadingContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        ResolveReferences(context.Entities);

        OnInitialize(context);
    }

    /// <summary>
    /// Points the references and entity collections the entity holds by identifier at the given
    /// entities, those held by the non-entity objects stored with their type name included.
    /// </summary>
    internal void ResolveReferences(ReadOnlyEntitySet entities)
    {
        ResolveReferences(this, entities);
    }

    private static void ResolveReferences(object holder, ReadOnlyEntitySet entities)
    {
        Type type = holder.GetType();

        foreach (var property in EntityReflectionHelpers.GetProperties(type).Concat(EntityReflectionHelpers.GetNonPublicPersistableProperties(type)))
        {
            switch (property.GetValue(holder))
            {
                case IResolvableEntityReference reference:
                    reference.Resolve(entities);
                    break;
                case { } value and not EntityBase when property.IsStoredWithTypeName():
                    ResolveReferences(value, entities);
                    break;
            }
        }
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

    void IJsonOnDeserialized.OnDeserialized()
    {
        foreach (var property in EntityReflectionHelpers.GetProperties(GetType()).Where(p => p.IsDataMember()))
        {
            IEnumerable<EntityBase> embedded = property.GetValue(this) switch
            {
                EntityBase entity => [entity],
                IEntityReference { IsEmbedded: true, Instance: EntityBase entity } => [entity],
                IEnumerable items and not string => items.OfType<EntityBase>(),
                _ => [],
            };

            foreach (var entity in embedded)
            {
                entity.owner = this;
            }
        }
    }
}
