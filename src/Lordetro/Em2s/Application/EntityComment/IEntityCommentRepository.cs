namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// Entity comments repository.
/// </summary>
public interface IEntityCommentRepository
{
    /// <summary>
    /// Create a new comment.
    /// </summary>
    /// <param name="comment">Comment to save.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>The comment.</returns>
    public Task<EntityComment> CreateAsync(EntityComment comment, CancellationToken cancellationToken = default);

    /// <summary>
    /// Find comments that correspond to the given criteria.
    /// </summary>
    /// <param name="criteria">Criteria defining the comment to find.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>The comments.</returns>
    public Task<IReadOnlyCollection<EntityComment>> GetCommentsAsync(EntityCommentCriteria criteria, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the comment identified by the provided id.
    /// </summary>
    /// <param name="commentId">Unique ID of the comment to find.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>The comment.</returns>
    public Task<EntityComment> GetCommentAsync(Guid commentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update a comment.
    /// </summary>
    /// <param name="comment">Comment to update.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>The comment.</returns>
    public Task<EntityComment> UpdateAsync(EntityComment comment, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete a comment.
    /// </summary>
    /// <param name="commentId">ID of the comment to delete.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    public Task DeleteAsync(Guid commentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete multiple comments
    /// </summary>
    /// <param name="commentToDeleteIds">IDs of the comments to delete.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    Task DeleteManyAsync(IEnumerable<Guid> commentToDeleteIds, CancellationToken cancellationToken);
}
