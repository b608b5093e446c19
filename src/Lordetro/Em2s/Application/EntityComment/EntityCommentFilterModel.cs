namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// Creators and last authors are compared with the users' full names.
/// </summary>
public record EntityCommentFilterModel
{
    public IReadOnlyCollection<string>? Categories { get; init; }

    public IReadOnlyCollection<string>? Creators { get; init; }

    public IReadOnlyCollection<string>? LastAuthors { get; init; }

    public IReadOnlyCollection<Guid>? EntitiesIds { get; init; }

    /// <summary>
    /// Found in the title or the content.
    /// </summary>
    public string? Keyword { get; init; }
}
