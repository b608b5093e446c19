namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// Marks a builder whose hierarchy is seen through <typeparamref name="TView"/> when no other view
/// is chosen.
/// </summary>
public interface IHierarchyViewWithDefaultView<TView> where TView : IHierarchyView
{
}
