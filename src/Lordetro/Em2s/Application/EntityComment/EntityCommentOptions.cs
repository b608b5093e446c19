/*
 * Init-only entity comment settings; categories default to an empty array, maximum page size to
 * 100.
 */
namespace Lordetro.Em2s.Application.EntityComment;

internal record EntityCommentOptions
{
    public const string Key = "Em2s:EntityComment";

    public IReadOnlyCollection<string> Categories { get; init; } = Array.Empty<string>();
    public int MaxPageSize { get; init; } = 100;
}
