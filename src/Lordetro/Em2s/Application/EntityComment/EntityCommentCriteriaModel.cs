namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// The comments asked for under a node of a hierarchy, and the page of them (from StartIndex up to,
/// not including, EndIndex).
/// </summary>
public record EntityCommentCriteriaModel
{
    public string HierarchyName { get; init; } = string.Empty;

    public Guid HierarchyNodeId { get; init; }

    public DateTime? StarTime { get; init; }

    public DateTime? EndTime { get; init; }

    public EntityCommentSortCriteriaModel? SortCriteria { get; init; }

    public IReadOnlyCollection<Guid>? CommentIds { get; init; }

    public int StartIndex { get; init; }

    public int? EndIndex { get; init; }

    public EntityCommentFilterModel? Filter { get; init; }
}
