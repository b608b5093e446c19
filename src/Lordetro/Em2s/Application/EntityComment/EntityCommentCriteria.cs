using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// What the repository selects; a criterion left null selects everything.
/// </summary>
public class EntityCommentCriteria
{
    /// <summary>
    /// With <see cref="EndTime"/>, the period the comments must overlap; a comment without a start
    /// or an end is open on that side.
    /// </summary>
    public DateTime? StarTime { get; init; }

    public DateTime? EndTime { get; init; }

    /// <summary>
    /// The comments of this node's entity and of its descendants.
    /// </summary>
    public HierarchyNode? HierarchyNode { get; init; }

    /// <summary>
    /// Entity name and path cannot be sorted on here: they leave the default order.
    /// </summary>
    public EntityCommentSortCriteria? SortCriteria { get; init; }

    public IReadOnlyCollection<Guid>? CommentsIds { get; init; }
}
