/*
 * Wraps the entity that every hierarchy descriptor stands for; only derived classes in this
 * assembly can construct it.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using FendaVia.Em2s;

internal abstract class EntityHierarchyItemDescriptorBase
{
    private protected EntityHierarchyItemDescriptorBase(EntityBase entity)
        => Entity = entity;

    internal EntityBase Entity { get; }
}
