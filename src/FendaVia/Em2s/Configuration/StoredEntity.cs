using System.Text.Json;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// An entity as the configuration store keeps it: System.Text.Json of its public properties and
/// its type's assembly-qualified name. Each read makes new entity objects, so no two loads share
/// one.
/// </summary>
internal sealed record StoredEntity(Guid Id, string TypeName, string Data)
{
    public static StoredEntity From(EntityBase entity)
    {
        Type type = entity.GetType();

        return new StoredEntity(entity.Id, type.AssemblyQualifiedName!, JsonSerializer.Serialize(entity, type));
    }

    public EntityBase ToEntity()
    {
        Type type = Type.GetType(TypeName, throwOnError: true)!;

        return (EntityBase)JsonSerializer.Deserialize(Data, type)!;
    }
}
