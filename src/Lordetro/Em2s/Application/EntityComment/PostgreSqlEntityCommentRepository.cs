/*
 * Stores entity comments in the PostgreSQL table entity_comment through Npgsql. Every operation
 * goes through QueryAsync, which opens its own connection, runs one command and maps each returned
 * row to an EntityComment by column position. Inserts and updates bind all eleven values through
 * AddValues and get the stored row back through RETURNING. Reads build their WHERE clause and
 * ordering from the criteria at call time. Deletes return nothing.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// Keeps the comments in the table entity_comment of the platform's PostgreSQL database. Times are
/// taken as UTC.
/// </summary>
internal sealed class PostgreSqlEntityCommentRepository(IConfiguration configuration, Em2sRuntimeOptions options) : IEntityCommentRepository
{
    /// <summary>
    /// QueryAsync reads columns by index in this order, from 0 for id to 10 for modified_at. Adding
    /// or moving a column means changing the reader too.
    /// </summary>
    private const string Columns = "id, category, title, content, entity_id, start_time, end_time, created_by, created_date, last_author, modified_at";

    /// <summary>
    /// Built once per repository instance from the configuration and runtime options. QueryAsync
    /// opens a fresh connection from it on each call.
    /// </summary>
    private readonly PlatformDatabaseConnection database = new(configuration, options);

    /// <summary>
    /// A comment without id is given a new one.
    /// </summary>
    public async Task<EntityComment> CreateAsync(EntityComment comment, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(comment, nameof(comment));

        // The id is set on the caller's object before the insert, because the insert binds @id.
        // The caller therefore sees the new id as well.
        if (comment.Id == Guid.Empty)
        {
            comment.Id = Guid.NewGuid();
        }

        var created = await QueryAsync($"INSERT INTO entity_comment ({Columns}) VALUES (@id, @category, @title, @content, @entityId, @startTime, @endTime, @createdBy, @createdDate, @lastAuthor, @modifiedAt) RETURNING {Columns}",
            command => AddValues(command, comment), cancellationToken);

        // Single throws unless exactly one row comes back; one inserted row gives that row as the
        // database stored it.
        return created.Single();
    }

    /// <summary>
    /// Ordered by the sort field (by creation when there is none, or when it is the entity's name or
    /// path), then by id.
    /// </summary>
    public Task<IReadOnlyCollection<EntityComment>> GetCommentsAsync(EntityCommentCriteria criteria, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(criteria, nameof(criteria));

        // The text starts empty because the callback writes it only after it knows which criteria
        // are set.
        return QueryAsync(string.Empty, command =>
        {
            var conditions = new List<string>();

            if (criteria.StarTime is not null)
            {
                // This and the end-time condition form an overlap test. For a 10:00–11:00 window,
                // a comment ending at 09:00 is excluded. A comment from 08:00 to 12:00, or one
                // with no end, is included.
                conditions.Add("(end_time IS NULL OR end_time >= @from)");
                command.Parameters.AddWithValue("from", Utc(criteria.StarTime.Value));
            }

            if (criteria.EndTime is not null)
            {
                conditions.Add("(start_time IS NULL OR start_time <= @to)");
                command.Parameters.AddWithValue("to", Utc(criteria.EndTime.Value));
            }

            if (criteria.HierarchyNode is not null)
            {
                conditions.Add("entity_id = ANY(@entities)");
                // The whole subtree's node ids go as one array parameter. The array is never
                // empty, since it holds at least the node itself.
                command.Parameters.AddWithValue("entities", SelfAndDescendants(criteria.HierarchyNode).Select(node => node.Id).ToArray());
            }

            // An empty id list selects nothing, since ANY over an empty array matches no row.
            if (criteria.CommentsIds is not null)
            {
                conditions.Add("id = ANY(@ids)");
                command.Parameters.AddWithValue("ids", criteria.CommentsIds.ToArray());
            }

            // Sort fields with no column here fall to created_date: EntityName, Path, or no sort
            // criteria at all.
            var sortColumn = criteria.SortCriteria?.Field switch
            {
                EntityCommentSortField.ModifiedAt => "modified_at",
                EntityCommentSortField.StartTime => "start_time",
                EntityCommentSortField.EndTime => "end_time",
                EntityCommentSortField.Category => "category",
                EntityCommentSortField.Title => "title",
                _ => "created_date",
            };
            // No sort criteria gives ASC. Criteria with Ascending left at its default of false
            // give DESC.
            var direction = criteria.SortCriteria is { Ascending: false } ? "DESC" : "ASC";

            // Without conditions there is no WHERE, so the whole table is read. The id tiebreak
            // keeps the order stable between equal sort values.
            command.CommandText = $"SELECT {Columns} FROM entity_comment"
                + (conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions))
                + $" ORDER BY {sortColumn} {direction}, id";
        }, cancellationToken);
    }

    /// <summary>
    /// Null when there is no such comment.
    /// </summary>
    public async Task<EntityComment> GetCommentAsync(Guid commentId, CancellationToken cancellationToken = default)
    {
        var comments = await QueryAsync($"SELECT {Columns} FROM entity_comment WHERE id = @id",
            command => command.Parameters.AddWithValue("id", commentId), cancellationToken);

        // The ! only silences nullable analysis, so the returned reference is null when no row
        // matched.
        return comments.SingleOrDefault()!;
    }

    /// <summary>
    /// Null when there is no such comment.
    /// </summary>
    public async Task<EntityComment> UpdateAsync(EntityComment comment, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(comment, nameof(comment));

        // Every column, created_by and created_date included, is overwritten from the passed
        // comment. Callers must carry the stored creation values to keep them.
        var updated = await QueryAsync("UPDATE entity_comment SET category = @category, title = @title, content = @content, entity_id = @entityId, start_time = @startTime, end_time = @endTime, "
            + $"created_by = @createdBy, created_date = @createdDate, last_author = @lastAuthor, modified_at = @modifiedAt WHERE id = @id RETURNING {Columns}",
            command => AddValues(command, comment), cancellationToken);

        // When no row has the id, RETURNING yields nothing and SingleOrDefault gives null.
        return updated.SingleOrDefault()!;
    }

    public async Task DeleteAsync(Guid commentId, CancellationToken cancellationToken = default)
    {
        // A missing id deletes nothing and raises no error. QueryAsync reads no rows from this
        // statement.
        await QueryAsync("DELETE FROM entity_comment WHERE id = @id", command => command.Parameters.AddWithValue("id", commentId), cancellationToken);
    }

    public async Task DeleteManyAsync(IEnumerable<Guid> commentToDeleteIds, CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(commentToDeleteIds, nameof(commentToDeleteIds));

        // The sequence is enumerated once into the array. An empty sequence deletes nothing.
        await QueryAsync("DELETE FROM entity_comment WHERE id = ANY(@ids)",
            command => command.Parameters.AddWithValue("ids", commentToDeleteIds.ToArray()), cancellationToken);
    }

    /// <summary>
    /// Depth-first, the node before its subtree. Root A with children B (child C) and D gives A, B,
    /// C, D. The recursion deepens with the tree.
    /// </summary>
    private static IEnumerable<HierarchyNode> SelfAndDescendants(HierarchyNode node)
    {
        return node.Children.SelectMany(SelfAndDescendants).Prepend(node);
    }

    /// <summary>
    /// The parameter names match the placeholders of both the INSERT and the UPDATE texts.
    /// </summary>
    private static void AddValues(NpgsqlCommand command, EntityComment comment)
    {
        command.Parameters.AddWithValue("id", comment.Id);
        command.Parameters.AddWithValue("category", comment.Category);
        command.Parameters.AddWithValue("title", comment.Title);
        command.Parameters.AddWithValue("content", comment.Content);
        command.Parameters.AddWithValue("entityId", comment.EntityId);
        // Nullable times are passed as DBNull.Value so the column receives SQL NULL.
        command.Parameters.AddWithValue("startTime", (object?)Utc(comment.StartTime) ?? DBNull.Value);
        command.Parameters.AddWithValue("endTime", (object?)Utc(comment.EndTime) ?? DBNull.Value);
        command.Parameters.AddWithValue("createdBy", comment.CreatedBy);
        command.Parameters.AddWithValue("createdDate", Utc(comment.CreatedDate));
        command.Parameters.AddWithValue("lastAuthor", comment.LastAuthor);
        command.Parameters.AddWithValue("modifiedAt", (object?)Utc(comment.ModifiedAt) ?? DBNull.Value);
    }

    /// <summary>
    /// SpecifyKind relabels without converting: a local 10:00 is sent as 10:00 UTC.
    /// </summary>
    private static DateTime Utc(DateTime time) => DateTime.SpecifyKind(time, DateTimeKind.Utc);

    /// <summary>
    /// Null passes through so callers can map it to DBNull.Value.
    /// </summary>
    private static DateTime? Utc(DateTime? time) => time is null ? null : Utc(time.Value);

    /// <summary>
    /// Runs the command (its text given, or set by <paramref name="prepare"/>) and reads the
    /// comments it returns.
    /// </summary>
    private async Task<IReadOnlyCollection<EntityComment>> QueryAsync(string sql, Action<NpgsqlCommand> prepare, CancellationToken cancellationToken)
    {
        // The connection, command and reader are each disposed when the call ends, in reverse
        // order.
        await using var connection = await database.OpenAsync(cancellationToken);
        await using NpgsqlCommand command = new(sql, connection);
        // Runs before execution so the callback can add parameters and, for reads, set the command
        // text.
        prepare(command);

        var comments = new List<EntityComment>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            // The indexes follow Columns. Nullable columns are checked with IsDBNull first,
            // because GetDateTime throws on NULL.
            comments.Add(new EntityComment
            {
                Id = reader.GetGuid(0),
                Category = reader.GetString(1),
                Title = reader.GetString(2),
                Content = reader.GetString(3),
                EntityId = reader.GetGuid(4),
                StartTime = reader.IsDBNull(5) ? null : reader.GetDateTime(5),
                EndTime = reader.IsDBNull(6) ? null : reader.GetDateTime(6),
                CreatedBy = reader.GetString(7),
                CreatedDate = reader.GetDateTime(8),
                LastAuthor = reader.GetString(9),
                ModifiedAt = reader.IsDBNull(10) ? null : reader.GetDateTime(10),
            });
        }

        return comments;
    }
}
