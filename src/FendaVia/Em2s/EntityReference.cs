using System.Text.Json.Serialization;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

/// <summary>
/// A property value pointing at another entity of the configuration by its identifier, or holding
/// it embedded. A reference by identifier is resolved when the entity holding it is initialized in
/// a store.
/// </summary>
public sealed class EntityReference<T> : IEntityReference, IResolvableEntityReference where T : EntityBase
{
    public EntityReference()
    {
    }

    public EntityReference(T instance, bool isEmbedded = false)
    {
        ValidationHelper.IsNotNull(instance, nameof(instance));

        Instance = instance;
        Id = instance.Id;
        IsEmbedded = isEmbedded;
    }

    public Guid? Id { get; set; }

    public bool IsEmbedded { get; set; }

    [JsonIgnore]
    public T? Instance { get; private set; }

    object? IEntityReference.Instance => Instance;

    /// <summary>
    /// The entity itself, stored with the reference only when it is embedded.
    /// </summary>
    [JsonInclude]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    private T? Embedded
    {
        get => IsEmbedded ? Instance : null;
        set => Instance = value;
    }

    void IResolvableEntityReference.Resolve(ReadOnlyEntitySet entities)
    {
        if (!IsEmbedded && Id is { } id)
        {
            Instance = entities.TryGet(id) as T;
        }
    }
}

internal interface IResolvableEntityReference
{
    void Resolve(ReadOnlyEntitySet entities);
}
