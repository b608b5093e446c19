namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// A node as a view of a hierarchy shows it, with the children the view keeps. Like nodes, a view
/// keeps the first view it is given to as its parent.
/// </summary>
public class HierarchyNodeView
{
    private HierarchyNodeView? parent;

    public HierarchyNodeView(HierarchyNode node, IEnumerable<HierarchyNodeView>? children = null)
    {
        ValidationHelper.IsNotNull(node, nameof(node));

        Node = node;
        Children = children?.ToList() ?? [];

        foreach (var child in Children)
        {
            child.parent ??= this;
        }
    }

    public HierarchyNode Node { get; }

    public Guid Id => Node.Id;

    public string Name => Node.Name;

    public List<HierarchyNodeView> Children { get; }

    public bool HasChildren => Children.Count > 0;

    /// <summary>
    /// The view of the node and of all its descendants.
    /// </summary>
    public static HierarchyNodeView CreateFrom(HierarchyNode node)
    {
        ValidationHelper.IsNotNull(node, nameof(node));

        return new HierarchyNodeView(node, node.Children.Select(CreateFrom));
    }

    public static HierarchyNodeView CreateFrom(HierarchyNodeView view, IEnumerable<HierarchyNodeView> children)
    {
        ValidationHelper.IsNotNull(view, nameof(view));

        return new HierarchyNodeView(view.Node, children);
    }

    /// <summary>
    /// This view or the first of its descendants, depth first, with the identifier; null if none.
    /// </summary>
    public HierarchyNodeView? Find(Guid id)
    {
        var pending = new Stack<HierarchyNodeView>([this]);

        while (pending.Count > 0)
        {
            var view = pending.Pop();

            if (view.Id == id)
            {
                return view;
            }

            for (var i = view.Children.Count - 1; i >= 0; i--)
            {
                pending.Push(view.Children[i]);
            }
        }

        return null;
    }

    /// <summary>
    /// The views from the root of this view's tree down to this view, itself included.
    /// </summary>
    public HierarchyPath GetAncestors()
    {
        var nodes = new List<HierarchyNodeView>();

        for (var view = this; view is not null; view = view.parent)
        {
            nodes.Add(view);
        }

        nodes.Reverse();

        return new HierarchyPath(nodes);
    }
}
