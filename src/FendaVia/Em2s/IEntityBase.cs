/*
 * The identifier, optional name and optional mnemonic of an entity.
 */
namespace FendaVia.Em2s;

public interface IEntityBase
{
    Guid Id { get; }

    string? Name { get; }

    string? Mnemonic { get; }
}
