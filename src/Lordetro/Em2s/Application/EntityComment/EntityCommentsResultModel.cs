namespace Lordetro.Em2s.Application.EntityComment;

public class EntityCommentsResultModel
{
    /// <summary>
    /// The page asked for.
    /// </summary>
    public IReadOnlyCollection<EntityCommentModel> Comments { get; init; } = [];

    /// <summary>
    /// All the comments matching, over every page.
    /// </summary>
    public int TotalNumberOfComments { get; init; }

    public EntityCommentFilterValuesModel FilterValues { get; init; } = new();
}

/// <summary>
/// The values the filter can choose from: those of every comment the user may view, filtered or
/// not.
/// </summary>
public class EntityCommentFilterValuesModel
{
    public IReadOnlyCollection<string> Categories { get; init; } = [];

    public IReadOnlyCollection<string> Creators { get; init; } = [];

    public IReadOnlyCollection<string> LastAuthors { get; init; } = [];

    public IReadOnlyCollection<Guid> EntitiesIds { get; init; } = [];
}
