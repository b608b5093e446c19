using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Chooses the view a hierarchy is read through.
/// </summary>
public interface IHierarchyViewFactory
{
    IHierarchyView Create(HierarchyViewCreateOptions options);
}
