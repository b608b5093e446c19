namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// A node of a hierarchy. A node keeps the first parent it is appended to, so nodes of a built tree
/// gathered under another root, such as the default root of a filtered view, stay where they are in
/// their tree.
/// </summary>
public class HierarchyNode
{
    private readonly LocalizableString name;
    private readonly List<HierarchyNode> children = [];

    public HierarchyNode(LocalizableString name)
        : this(name, Guid.NewGuid())
    {
    }

    protected HierarchyNode(LocalizableString name, Guid id)
    {
        ValidationHelper.IsNotNull(name, nameof(name));

        this.name = name;
        Id = id;
    }

    public Guid Id { get; }

    /// <summary>
    /// Read in the current UI culture.
    /// </summary>
    public string Name => name.ToString();

    public HierarchyDefinition? Hierarchy { get; set; }

    public HierarchyNode? Parent { get; private set; }

    public IReadOnlyList<HierarchyNode> Children => children;

    public bool HasChildren => children.Count > 0;

    public void AppendChild(HierarchyNode child)
    {
        ValidationHelper.IsNotNull(child, nameof(child));

        children.Add(child);
        child.Parent ??= this;
    }
}
