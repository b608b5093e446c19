/*
 * Creates, reads, updates, deletes and exports comments attached to hierarchy entities, checking a
 * hierarchical manage permission on the entity node before each write. Writes validate the
 * incoming model, stamp the current user and a time rounded to seconds, persist through the
 * repository, and for create, update and single delete write an audit entry. Reads query the
 * repository, map each stored comment into a model with the entity name, a permission-limited path
 * and users' display names, optionally sort in memory by name or path, then drop comments the
 * caller may not view and filter and page in one pass. Bulk delete and export reuse that read path
 * with paging widened to every match.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Web.API.Identity;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Foundation.UserManagement;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.EntityComment;

/// <summary>
/// Holds no mutable state of its own; every call reads options, the clock and the current identity
/// afresh.
/// </summary>
internal class EntityCommentService(
    IEntityCommentRepository entityCommentRepository,
    IOptions<EntityCommentOptions> entityCommentOptions,
    ITimeService timeService,
    IIdentityService identityService,
    IHierarchyService hierarchyService,
    IAuthorizationChecker authorizationChecker,
    IAuditLogService auditLogService,
    EntityCommentExporter entityCommentExporter,
    IUserInformationService userInformationService) : IEntityCommentService
{
    public async Task<EntityCommentModel> CreateAsync(EntityCommentModel comment, string hierarchyName,
        CancellationToken cancellationToken = default)
    {
        // Validation runs before the permission check so that a null comment is rejected before
        // its EntityId is read.
        ValidateComment(comment);

        if (!await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ManageEntityComment,
                new SecurableHierarchyNode(comment.EntityId)))
        {
            throw new UnauthorizedAccessException();
        }

        var currentUser = identityService.CurrentUserId;
        // Caller-supplied CreatedBy, CreatedDate and LastAuthor are overwritten; every other
        // field, including Id, is kept from the incoming model.
        var commentToCreate = comment with
        {
            CreatedBy = currentUser,
            CreatedDate = timeService.GetCurrentUtcTime().RoundToSeconds(),
            LastAuthor = currentUser,
        };
        // The repository's returned entity, not the local copy, is what gets audited and mapped
        // back to the caller.
        var createdComment = await entityCommentRepository.CreateAsync(FromModel(commentToCreate), cancellationToken);

        await auditLogService.LogForCurrentUserAsync(EntityCommentAuditLogDefinitions.EntityCommentCreated,
            createdComment.Title, createdComment.Content);
        
        // Mapping turns the stored user ids into display names, so the returned CreatedBy and
        // LastAuthor differ from what was persisted.
        return await ToModelAsync(createdComment, hierarchyName);
    }

    public async Task<EntityCommentsResultModel> GetCommentsAsync(EntityCommentCriteriaModel criteria,
        CancellationToken cancellationToken = default)
    {
        var commentsFromRepository = await entityCommentRepository.GetCommentsAsync(FromModel(criteria), cancellationToken);
        var comments = await ToModelAsync(commentsFromRepository, criteria.HierarchyName);
        // Entity name and path exist only after mapping, so these two sort fields are applied here
        // in memory; the sort criteria are also passed to the repository through FromModel.
        if (criteria.SortCriteria?.Field is EntityCommentSortField.EntityName or EntityCommentSortField.Path)
        {
            comments = SortCommentsByEntityNameOrPath(criteria, comments);
        }

        // Paging happens after the view-permission check, so the page and the total count cover
        // only comments the caller may see.
        return await FilterComments(criteria, comments);
    }

    public Task<IReadOnlyCollection<string>> GetCategoriesAsync()
    {
        // Categories come from configuration, not from the stored comments.
        return Task.FromResult(entityCommentOptions.Value.Categories);
    }

    public async Task<EntityCommentModel> UpdateAsync(EntityCommentModel comment, string hierarchyName,
        CancellationToken cancellationToken = default)
    {
        ValidateComment(comment);

        if (!await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ManageEntityComment,
                new SecurableHierarchyNode(comment.EntityId)))
        {
            throw new UnauthorizedAccessException();
        }

        // The stored comment is needed both to confirm it exists and to keep its original creator
        // and creation date.
        var existingComment = await entityCommentRepository.GetCommentAsync(comment.Id, cancellationToken);
        if (existingComment == null)
        {
            throw new NotFoundException();
        }

        // Moving a comment to another entity needs the manage permission on the old entity too;
        // for an unchanged entity the check above already covered it.
        if (existingComment.EntityId != comment.EntityId &&
            !await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ManageEntityComment,
                new SecurableHierarchyNode(existingComment.EntityId)))
        {
            throw new UnauthorizedAccessException();
        }

        var currentUser = identityService.CurrentUserId;
        var roundedDateTime = timeService.GetCurrentUtcTime().RoundToSeconds();
        // The creator and creation date stay those stored: the caller's model holds display names.
        var commentToUpdate = comment with
        {
            CreatedBy = existingComment.CreatedBy,
            CreatedDate = existingComment.CreatedDate,
            LastAuthor = currentUser,
            ModifiedAt = roundedDateTime
        };

        var updatedComment = await entityCommentRepository.UpdateAsync(FromModel(commentToUpdate), cancellationToken);
        // A null result from the repository is treated as not found, the same as a failed lookup.
        if (updatedComment == null)
        {
            throw new NotFoundException();
        }

        // The audit entry records both the old and the new title and content.
        await auditLogService.LogForCurrentUserAsync(EntityCommentAuditLogDefinitions.EntityCommentUpdated, existingComment.Title,
            updatedComment.Title, existingComment.Content, updatedComment.Content);
        return await ToModelAsync(updatedComment, hierarchyName);
    }

    public async Task<EntityCommentModel> DeleteAsync(Guid commentId, string hierarchyName,
        CancellationToken cancellationToken = default)
    {
        // The lookup precedes the permission check because the entity to authorize against comes
        // from the stored comment, not from the caller.
        var comment = await entityCommentRepository.GetCommentAsync(commentId, cancellationToken);
        if (comment == null)
        {
            throw new NotFoundException();
        }

        if (!await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ManageEntityComment,
                new SecurableHierarchyNode(comment.EntityId)))
        {
            throw new UnauthorizedAccessException();
        }

        await entityCommentRepository.DeleteAsync(commentId, cancellationToken);
        await auditLogService.LogForCurrentUserAsync(EntityCommentAuditLogDefinitions.EntityCommentDeleted, comment.Id,
            comment.EntityId);

        // The model is built from the copy read before deletion, so the caller gets back what was
        // removed.
        return await ToModelAsync(comment, hierarchyName);
    }

    public async Task<IReadOnlyCollection<EntityCommentModel>> DeleteAllAsync(EntityCommentCriteriaModel criteria,
        CancellationToken cancellationToken)
    {
        // StartIndex 0 with EndIndex int.MaxValue makes FilterComments' page limit int.MaxValue,
        // so every viewable comment that passes the filter is returned.
        var commentsForCriteria = await GetCommentsAsync(criteria with { StartIndex = 0, EndIndex = int.MaxValue },
            cancellationToken);
        var commentToDelete = new Dictionary<Guid, EntityCommentModel>();

        foreach (var comment in commentsForCriteria.Comments)
        {
            // The read path checked only view permission; the manage permission is checked here
            // per comment, and comments failing it are skipped rather than failing the whole call.
            if (await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ManageEntityComment,
                    new SecurableHierarchyNode(comment.EntityId)))
            {
                // Dictionary.Add throws if the same id appears twice in the result.
                commentToDelete.Add(comment.Id, comment);
            }
        }

        await entityCommentRepository.DeleteManyAsync(commentToDelete.Keys, cancellationToken);

        // The returned models carry display names in their user fields, as produced by mapping.
        return commentToDelete.Values;
    }

    public async Task<string> ExportCommentsAsync(Stream stream, EntityCommentExportCriteriaModel criteria,
        CancellationToken cancellationToken)
    {
        // Same widening as bulk delete, so the export contains every viewable matching comment
        // rather than one page.
        var commentsResult = await GetCommentsAsync(criteria with
        {
            StartIndex = 0, 
            EndIndex = int.MaxValue
        }, cancellationToken);

        return await entityCommentExporter.ExportComments(stream, commentsResult.Comments, criteria.Format,
            cancellationToken);
    }

    /// <summary>
    /// Called only when Field is EntityName or Path; any other value would make the switch
    /// expression throw. OrderBy is stable, so ties keep the repository's order.
    /// </summary>
    private static IEnumerable<EntityCommentModel> SortCommentsByEntityNameOrPath(
        EntityCommentCriteriaModel criteria, IEnumerable<EntityCommentModel> comments)
    {
        return criteria.SortCriteria.Field switch
        {
            EntityCommentSortField.EntityName => criteria.SortCriteria.Ascending
                ? comments.OrderBy(c => c.EntityName)
                : comments.OrderByDescending(c => c.EntityName),
            EntityCommentSortField.Path => criteria.SortCriteria.Ascending
                ? comments.OrderBy(c => c.PathToEntity)
                : comments.OrderByDescending(c => c.PathToEntity),
        };
    }

    /// <summary>
    /// ValidatedNotNull tells code analysis the argument is non-null after this call, and
    /// DebuggerStepThrough keeps the debugger from stepping into these guard calls.
    /// </summary>
    [DebuggerStepThrough]
    private static void ValidateComment([ValidatedNotNull] EntityCommentModel comment)
    {
        comment.IsNotNull();
        comment.Category.IsNotNullOrWhiteSpace();
        comment.Title.IsNotNullOrWhiteSpace();
        comment.Content.IsNotNullOrWhiteSpace();
        comment.EntityId.IsValidId();
        comment.EndTime.IsAfter(comment.StartTime);
    }

    /// <summary>
    /// A null filter passes everything, and each list criterion is ignored when null or empty.
    /// Within a list any one match passes; across criteria all must pass. Example: Categories
    /// ["Maintenance", "Safety"] accepts a comment in category "safety", since the comparison
    /// ignores case. Creators and LastAuthors are compared with the mapped display names, not user
    /// ids.
    /// </summary>
    private static bool PassFilter(EntityCommentModel model, EntityCommentFilterModel filter)
    {
        if (filter == null)
        {
            return true;
        }

        if (filter.Categories is { Count: > 0 } && filter.Categories.All(c =>
                !c.Equals(model.Category, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        if (filter.Creators is { Count: > 0 } && filter.Creators.All(c =>
                !c.Equals(model.CreatedBy, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        if (filter.LastAuthors is { Count: > 0 } && filter.LastAuthors.All(c =>
                !c.Equals(model.LastAuthor, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        if (filter.EntitiesIds is { Count: > 0 } && filter.EntitiesIds.All(c => c != model.EntityId))
        {
            return false;
        }

        // A whitespace-only keyword is ignored; otherwise it must appear, ignoring case, in the
        // title or the content.
        if (!string.IsNullOrWhiteSpace(filter.Keyword))
        {
            if (!model.Title.Contains(filter.Keyword, StringComparison.OrdinalIgnoreCase) &&
                !model.Content.Contains(filter.Keyword, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// EntityName and PathToEntity have no counterpart here, since they are derived during mapping.
    /// </summary>
    private static EntityComment FromModel(EntityCommentModel comment)
    {
        return new EntityComment()
        {
            Id = comment.Id,
            Category = comment.Category,
            Title = comment.Title,
            Content = comment.Content,
            EntityId = comment.EntityId,
            StartTime = comment.StartTime,
            EndTime = comment.EndTime,
            CreatedBy = comment.CreatedBy,
            CreatedDate = comment.CreatedDate,
            LastAuthor = comment.LastAuthor,
            ModifiedAt = comment.ModifiedAt,
        };
    }

    /// <summary>
    /// A missing sort stays null instead of becoming a default sort.
    /// </summary>
    private static EntityCommentSortCriteria? FromModel(EntityCommentSortCriteriaModel? sortCriteria)
    {
        return sortCriteria is null
            ? null
            : new EntityCommentSortCriteria
            {
                Ascending = sortCriteria.Ascending, Field = sortCriteria.Field
            };
    }

    /// <summary>
    /// An unknown user falls back to the raw user name. A blank last name yields the first name
    /// alone, or an empty string when that is null; otherwise "First Last". Example: FirstName
    /// "Ana", LastName " " gives "Ana".
    /// </summary>
    private async Task<string> GetUserFullName(string userName)
    {
        var userInformation = await userInformationService.GetInformationAsync(userName);
        return userInformation == null
            ? userName
            : (string.IsNullOrWhiteSpace(userInformation.LastName)
                ? userInformation.FirstName ?? ""
                : $"{userInformation.FirstName} {userInformation.LastName}");
    }

    /// <summary>
    /// Runs in one pass. Filter values are gathered from every viewable comment before the filter
    /// is applied, so they describe the unfiltered set. The loop keeps running after the page is
    /// full so that the count and filter values cover all comments. Example: StartIndex 10,
    /// EndIndex 20 and 35 matching comments give upperLimit 10, matches 11 to 20 in the result, and
    /// a total of 35.
    /// </summary>
    private async Task<EntityCommentsResultModel> FilterComments(EntityCommentCriteriaModel criteria,
        IEnumerable<EntityCommentModel> comments)
    {
        var result = new List<EntityCommentModel>();
        var index = 0;

        var lastAuthors = new HashSet<string>();
        var creators = new HashSet<string>();
        var entitiesIds = new HashSet<Guid>();
        var categories = new HashSet<string>();
        // With no EndIndex the page size falls back to the configured MaxPageSize.
        var upperLimit = criteria.EndIndex is null
            ? entityCommentOptions.Value.MaxPageSize
            : criteria.EndIndex.Value - criteria.StartIndex;
        foreach (var comment in comments)
        {
            if (!await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ViewEntityComment, new SecurableHierarchyNode(comment.EntityId)))
            {
                continue;
            }

            categories.Add(comment.Category);
            entitiesIds.Add(comment.EntityId);
            creators.Add(comment.CreatedBy);
            lastAuthors.Add(comment.LastAuthor);
            if (!PassFilter(comment, criteria.Filter))
            {
                continue;
            }

            // The post-increment compares the count before this comment, so with StartIndex 10 the
            // first ten matches are skipped; index ends as the number of matches and becomes the
            // total.
            if (index++ < criteria.StartIndex)
            {
                continue;
            }

            if (result.Count >= upperLimit)
            {
                continue;
            }

            result.Add(comment);
        }

        return new EntityCommentsResultModel
        {
            Comments = result,
            TotalNumberOfComments = index,
            FilterValues = new EntityCommentFilterValuesModel
            {
                Categories = categories.OrderBy(v => v).ToArray(),
                EntitiesIds = entitiesIds,
                Creators = creators.OrderBy(v => v).ToArray(),
                LastAuthors = lastAuthors.OrderBy(v => v).ToArray(),
            }
        };
    }

    /// <summary>
    /// A comment whose entity is not found in the named hierarchy gets a null EntityName and an
    /// empty path. Each call looks up two users one after the other.
    /// </summary>
    private async Task<EntityCommentModel> ToModelAsync(EntityComment comment, string hierarchyName)
    {
        var definition = hierarchyService.GetDefinition(hierarchyName);
        var nodeView = hierarchyService.GetNode(definition, comment.EntityId);
        return new EntityCommentModel
        {
            Id = comment.Id,
            Category = comment.Category,
            Title = comment.Title,
            Content = comment.Content,
            EntityId = comment.EntityId,
            EntityName = nodeView?.Node.Name,
            
            PathToEntity = await GetLimitedNodePathAsync(nodeView?.Node),
            StartTime = comment.StartTime,
            EndTime = comment.EndTime,

            CreatedBy = await GetUserFullName(comment.CreatedBy),
            CreatedDate = comment.CreatedDate,
            LastAuthor = await GetUserFullName(comment.LastAuthor),
            ModifiedAt = comment.ModifiedAt
        };
    }

    /// <summary>
    /// Awaits one comment at a time, so the output keeps the input order.
    /// </summary>
    private async Task<IEnumerable<EntityCommentModel>> ToModelAsync(IEnumerable<EntityComment> comments, string hierarchyName)
    {
        List<EntityCommentModel> result = [];
        foreach (var c in comments)
        {
            result.Add(await ToModelAsync(c, hierarchyName));
        }

        return result;
    }

    /// <summary>
    /// The path lists ancestors only, root first, and leaves out the entity itself and virtual root
    /// nodes. Leading ancestors the caller cannot view are dropped, but once a viewable one is
    /// reached all deeper ones are kept. Example: Site &gt; Area &gt; Line with Site not viewable
    /// gives "Area &gt; Line". A node without a parent gives an empty string.
    /// </summary>
    private async Task<string> GetLimitedNodePathAsync(HierarchyNode? node)
    {
        if (node?.Parent == null)
        {
            return string.Empty;
        }

        List<(HierarchyNode node, bool canRead)> nodes = [];
        var curNode = node.Parent;

        while (curNode != null)
        {
            // skip virtual node
            if (curNode is not VirtualRootHierarchyNode)
            {
                nodes.Insert(0, (curNode, await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ViewEntityComment, new SecurableHierarchyNode(curNode.Id))));
            }
            curNode = curNode.Parent;
        }
        
        return string.Join(" > ", nodes
            .SkipWhile(n => !n.canRead)
            .Select(n => n.node.Name));
    }

    /// <summary>
    /// An unknown node id leaves HierarchyNode null. Times are rounded to seconds, matching the
    /// rounding used when stamping writes. Filter and paging are not sent to the repository; they
    /// are applied in memory afterwards.
    /// </summary>
    private EntityCommentCriteria FromModel(EntityCommentCriteriaModel criteria)
    {
        var hierarchyType = hierarchyService.GetDefinition(criteria.HierarchyName);
        var node = hierarchyService.GetNode(hierarchyType, criteria.HierarchyNodeId);
        return new EntityCommentCriteria
        {
            StarTime = criteria.StarTime?.RoundToSeconds(),
            EndTime = criteria.EndTime?.RoundToSeconds(),
            HierarchyNode = node?.Node,

            SortCriteria = FromModel(criteria.SortCriteria),
            CommentsIds = criteria.CommentIds
        };
    }
}
