/*
 * Sort field and direction. The model travels in EntityCommentCriteriaModel and the other in
 * EntityCommentCriteria. The repository orders EntityName and Path by created date.
 */
namespace Lordetro.Em2s.Application.EntityComment;

public enum EntityCommentSortField
{
    CreatedDate,
    ModifiedAt,
    StartTime,
    EndTime,
    Category,
    Title,
    EntityName,
    Path,
}

public class EntityCommentSortCriteria
{
    public EntityCommentSortField Field { get; init; }

    public bool Ascending { get; init; }
}

public record EntityCommentSortCriteriaModel
{
    public EntityCommentSortField Field { get; init; }

    public bool Ascending { get; init; }
}
