/*
 * Comment query criteria plus the output format of an export.
 */
namespace Lordetro.Em2s.Application.EntityComment;

public record EntityCommentExportCriteriaModel : EntityCommentCriteriaModel
{
    public EntityCommentExportFormat Format { get; init; }
}

public enum EntityCommentExportFormat
{
    Xlsx,
    Csv,
}
