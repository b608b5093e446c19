namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// A comment as stored: the user names are the ones signed in, times are UTC.
/// </summary>
public class EntityComment
{
    public Guid Id { get; set; }

    public string Category { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Content { get; set; } = string.Empty;

    public Guid EntityId { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public string CreatedBy { get; set; } = string.Empty;

    public DateTime CreatedDate { get; set; }

    public string LastAuthor { get; set; } = string.Empty;

    public DateTime? ModifiedAt { get; set; }
}
