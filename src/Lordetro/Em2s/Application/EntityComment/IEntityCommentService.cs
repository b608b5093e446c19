namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// Comments on the entities of a hierarchy, for the current user: managing a comment needs
/// ManageEntityComment on its node, seeing it ViewEntityComment.
/// </summary>
public interface IEntityCommentService
{
    Task<EntityCommentModel> CreateAsync(EntityCommentModel comment, string hierarchyName, CancellationToken cancellationToken = default);

    Task<EntityCommentsResultModel> GetCommentsAsync(EntityCommentCriteriaModel criteria, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<string>> GetCategoriesAsync();

    Task<EntityCommentModel> UpdateAsync(EntityCommentModel comment, string hierarchyName, CancellationToken cancellationToken = default);

    Task<EntityCommentModel> DeleteAsync(Guid commentId, string hierarchyName, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<EntityCommentModel>> DeleteAllAsync(EntityCommentCriteriaModel criteria, CancellationToken cancellationToken);

    /// <summary>
    /// Writes the file to the stream and returns its name.
    /// </summary>
    Task<string> ExportCommentsAsync(Stream stream, EntityCommentExportCriteriaModel criteria, CancellationToken cancellationToken);
}
