namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// A comment as shown to the user: CreatedBy and LastAuthor hold the users' full names, with the
/// entity's name and the path of its ancestors.
/// </summary>
public record EntityCommentModel
{
    public Guid Id { get; init; }

    public string Category { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public string Content { get; init; } = string.Empty;

    public Guid EntityId { get; init; }

    public string? EntityName { get; init; }

    public string PathToEntity { get; init; } = string.Empty;

    public DateTime? StartTime { get; init; }

    public DateTime? EndTime { get; init; }

    public string CreatedBy { get; init; } = string.Empty;

    public DateTime CreatedDate { get; init; }

    public string LastAuthor { get; init; } = string.Empty;

    public DateTime? ModifiedAt { get; init; }
}
