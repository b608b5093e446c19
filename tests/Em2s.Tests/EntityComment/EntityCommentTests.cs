/*
 * Drives the entity comment service in a started host whose hierarchy is one site above two
 * equipments, switching the signed-in user between calls to test permissions. Creating, updating
 * and deleting need a manager profile on the comment's entity, both the current one and any new
 * one, and each success writes an audit entry. Reads return only comments on entities the user can
 * see, with filters, paging and sorting. The exports render the same data as a workbook or as CSV
 * in the runtime's time zone.
 */
using System.Globalization;
using ClosedXML.Excel;
using Em2s.Tests.Hierarchy;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.EntityComment;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Authorization.AuthorizationTests;

namespace Em2s.Tests.EntityComment;

/// <summary>
/// Comments on a site (North) holding a pump and a fan, in the program's host: bob manages the
/// site; alice manages the pump and only views the fan.
/// </summary>
[Collection("Database")]
public class EntityCommentTests
{
    /// <summary>
    /// The twelve column titles, identical in the workbook's first row and the CSV's first line.
    /// </summary>
    private const string Header = "Category,Id,Title,Content,Entity Path,Entity Name,Start Time,End Time,Created By,Modified At,Last Author,Created Date";
    /// <summary>
    /// UTC base time. Comment offsets each start by whole hours and ends the comment two hours
    /// later.
    /// </summary>
    private static readonly DateTime Start = new(2024, 1, 15, 10, 0, 0, DateTimeKind.Utc);
    private readonly HierarchyTests.Site site = new() { Name = "North" };
    private readonly HierarchyTests.Equipment pump;
    private readonly HierarchyTests.Equipment fan;

    public EntityCommentTests()
    {
        // Set here because a field initializer cannot read the site field.
        pump = new() { Name = "Pump", Parent = site };
        fan = new() { Name = "Fan", Parent = site };
        // Runs before every test, as xUnit creates a new instance for each.
        TestDatabase.Reset("entity_comment");
    }

    /// <summary>
    /// Built anew on each read. Queries start at the site node of the workspace hierarchy, so they
    /// can reach all three entities.
    /// </summary>
    private EntityCommentCriteriaModel Criteria => new() { HierarchyName = DefaultHierarchyDefinitions.WorkspaceHierarchy, HierarchyNodeId = site.Id };

    [Fact]
    public async Task CommentIsCreatedUpdatedAndDeletedWithItsAuditEntries()
    {
        await using var app = await StartAsync();
        SignIn(app, "bob");
        var comments = Service(app);
        // Bob manages the site and so also the fan below it. This comment is later used to check
        // what alice may not change.
        var onFan = await comments.CreateAsync(Comment(fan.Id, "Noise"), Criteria.HierarchyName);
        SignIn(app, "alice");

        var created = await comments.CreateAsync(Comment(pump.Id, "Seal"), Criteria.HierarchyName);
        var updated = await comments.UpdateAsync(created with { Title = "Seal 2", Content = "Replaced" }, Criteria.HierarchyName);
        var stored = await app.Services.CreateScope().ServiceProvider.GetRequiredService<IEntityCommentRepository>().GetCommentAsync(created.Id);

        // Returned models show user names upper-cased, while the repository stores the login as
        // given.
        Assert.Equal(("Pump", "ALICE", "ALICE", "alice"), (updated.EntityName, updated.CreatedBy, updated.LastAuthor, stored.CreatedBy));
        // A blank category, an empty title, blank content, or an end one hour before the unchanged
        // start is each rejected with ArgumentException.
        foreach (var wrong in new[] { created with { Category = " " }, created with { Title = "" }, created with { Content = " " }, created with { EndTime = Start.AddHours(-1) } })
        {
            await Assert.ThrowsAsync<ArgumentException>(() => comments.CreateAsync(wrong, Criteria.HierarchyName));
        }

        // Alice holds no profile on the site itself.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => comments.CreateAsync(Comment(site.Id, "Leak"), Criteria.HierarchyName));
        // Moving her own comment to the fan fails because she is only an operator there.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => comments.UpdateAsync(updated with { EntityId = fan.Id }, Criteria.HierarchyName));
        // Moving bob's fan comment to her pump also fails, as she cannot manage the comment's
        // current entity.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => comments.UpdateAsync(onFan with { EntityId = pump.Id }, Criteria.HierarchyName));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => comments.DeleteAsync(onFan.Id, Criteria.HierarchyName));
        // An id with no stored comment gives NotFoundException.
        await Assert.ThrowsAsync<NotFoundException>(() => comments.UpdateAsync(updated with { Id = Guid.NewGuid() }, Criteria.HierarchyName));
        // Delete returns the removed comment as it was last stored.
        Assert.Equal("Seal 2", (await comments.DeleteAsync(created.Id, Criteria.HierarchyName)).Title);
        await Assert.ThrowsAsync<NotFoundException>(() => comments.DeleteAsync(created.Id, Criteria.HierarchyName));

        // Logs come newest first. The rejected calls above left no comment entries, so exactly
        // four remain.
        var audit = await app.Services.GetRequiredService<IAuditLogService>().GetLogsAsync(new AuditLogQuery());
        Assert.Equal(
            ["alice: Entity comment deleted.",
             "alice: Entity comment updated from title Seal to title Seal 2 or content Seal seen to content Replaced.",
             "alice: Entity comment created with title Seal and content Seal seen.",
             "bob: Entity comment created with title Noise and content Noise seen."],
            audit.Where(log => log.CategoryKey == "EntityCommentLog").Select(log => $"{log.User}: {log.Action}"));
    }

    [Fact]
    public async Task CommentsOfTheViewableNodesArePagedFilteredAndSorted()
    {
        await using var app = await StartAsync();
        SignIn(app, "bob");
        var comments = Service(app);
        // Three comments: Leak on the site, Seal on the pump and Noise on the fan.
        var (_, seal, noise) = await CreateThreeAsync(comments);
        SignIn(app, "alice");
        await comments.UpdateAsync(seal with { Content = "Replaced" }, Criteria.HierarchyName);

        // Alice sees the pump and fan comments but not the site's Leak, so the total is 2. Sorted
        // by entity name, Fan comes before Pump, giving Noise then Seal.
        var all = await comments.GetCommentsAsync(Criteria with { SortCriteria = new() { Field = EntityCommentSortField.EntityName, Ascending = true } });

        Assert.Equal((2, "Noise,Seal"), (all.TotalNumberOfComments, Titles(all)));
        Assert.Equal(["Maintenance", "Observation"], all.FilterValues.Categories);
        // Seal's last author became ALICE through her update, while Noise keeps BOB; the creators
        // list only BOB.
        Assert.Equal("BOB;ALICE,BOB", string.Join(",", all.FilterValues.Creators) + ";" + string.Join(",", all.FilterValues.LastAuthors));
        Assert.Equal(new[] { fan.Id, pump.Id }.Order(), all.FilterValues.EntitiesIds.Order());
        // Paging keeps the total at 2 while returning a single comment.
        var page = await comments.GetCommentsAsync(Criteria with { StartIndex = 1, EndIndex = 2, SortCriteria = new() { Field = EntityCommentSortField.StartTime } });
        Assert.Equal((2, "Noise"), (page.TotalNumberOfComments, Titles(page)));
        // Category and creator match regardless of case, and the keyword PLAC finds Seal through
        // its content, Replaced.
        foreach (var (filter, titles) in new (EntityCommentFilterModel, string)[]
                 {
                     (new() { Categories = ["maintenance"] }, "Seal"), (new() { Creators = ["Bob"] }, "Noise,Seal"),
                     (new() { LastAuthors = ["alice"] }, "Seal"), (new() { EntitiesIds = [noise.EntityId] }, "Noise"), (new() { Keyword = "PLAC" }, "Seal"),
                 })
        {
            Assert.Equal(titles, Titles(await comments.GetCommentsAsync(Criteria with { Filter = filter, SortCriteria = new() { Field = EntityCommentSortField.Title, Ascending = true } })));
        }

        SignIn(app, "bob");
        // Bob sees all three comments. A comment on the root site has an empty path and sorts
        // first, while the pump and fan comments have the path North.
        var byPath = await comments.GetCommentsAsync(Criteria with { SortCriteria = new() { Field = EntityCommentSortField.Path, Ascending = true } });
        Assert.Equal(("", "North"), (byPath.Comments.First().PathToEntity, byPath.Comments.Last().PathToEntity));
        Assert.Equal("Leak", byPath.Comments.First().Title);
    }

    [Fact]
    public async Task DeleteAllRemovesTheMatchingCommentsTheUserManages()
    {
        await using var app = await StartAsync();
        SignIn(app, "bob");
        var comments = Service(app);
        await CreateThreeAsync(comments);
        SignIn(app, "alice");

        // Alice manages only the pump, so only Seal is deleted. Noise stays because she is only an
        // operator on the fan.
        Assert.Equal(["Seal"], (await comments.DeleteAllAsync(Criteria, default)).Select(comment => comment.Title));
        SignIn(app, "bob");
        // Bob still sees the other two comments.
        Assert.Equal("Leak,Noise", Titles(await comments.GetCommentsAsync(Criteria with { SortCriteria = new() { Field = EntityCommentSortField.Title, Ascending = true } })));
    }

    [Fact]
    public async Task CommentsAreExportedAsXlsxAndCsvInTheSiteTimeZone()
    {
        await using var app = await StartAsync();
        SignIn(app, "bob");
        var comments = Service(app);
        await CreateThreeAsync(comments);
        // The Paris time zone and the en-GB culture make both the shifted times and the day-first
        // date format testable.
        app.Services.GetRequiredService<Em2sRuntimeConfiguration>().TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Europe/Paris");
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-GB");
        var criteria = new EntityCommentExportCriteriaModel { HierarchyName = Criteria.HierarchyName, HierarchyNodeId = site.Id, Format = EntityCommentExportFormat.Xlsx };
        using var xlsx = new MemoryStream();
        using var csv = new MemoryStream();

        // Each file name is EntityComments_ followed by digits and the format's extension.
        Assert.Matches(@"^EntityComments_\d+\.xlsx$", await comments.ExportCommentsAsync(xlsx, criteria, default));
        Assert.Matches(@"^EntityComments_\d+\.csv$", await comments.ExportCommentsAsync(csv, criteria with { Format = EntityCommentExportFormat.Csv }, default));
        // A value outside the defined formats throws ArgumentOutOfRangeException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => comments.ExportCommentsAsync(Stream.Null, criteria with { Format = (EntityCommentExportFormat)9 }, default));

        using var workbook = new XLWorkbook(xlsx);
        // Takes the first twelve cells of each used row, the header row included.
        var rows = workbook.Worksheet(1).RowsUsed().Select(row => row.Cells(1, 12).Select(cell => cell.Value).ToArray()).ToArray();
        Assert.Equal(Header, string.Join(",", rows[0]));
        var seal = rows.Single(row => row[2].ToString() == "Seal");
        // Four rows: the header and three comments. Seal starts at 10:00 UTC plus one hour, and
        // Paris in winter is UTC+1, so the sheet shows 12:00.
        Assert.Equal((4, "North", "Pump", new DateTime(2024, 1, 15, 12, 0, 0), "BOB"), (rows.Length, seal[4].GetText(), seal[5].GetText(), seal[6].GetDateTime(), seal[8].GetText()));
        // Lines end in CRLF; dropping empty entries keeps a trailing line break from adding a
        // line.
        var lines = System.Text.Encoding.UTF8.GetString(csv.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal((4, Header), (lines.Length, lines[0]));
        // The CSV writes dates day first and in the site time zone, with the end two hours after
        // the 12:00 start.
        Assert.Contains(lines, line => line.StartsWith("Maintenance,") && line.Contains(",Seal,Seal seen,North,Pump,15/01/2024 12:00:00,15/01/2024 14:00:00,BOB,"));
    }

    [Fact]
    public async Task CategoriesAreTheConfiguredOnes()
    {
        await using var app = await StartAsync();

        // The categories come back in the configured order.
        Assert.Equal(["Maintenance", "Incident", "Observation"], await Service(app).GetCategoriesAsync());
    }

    private async Task<WebApplication> StartAsync()
    {
        // Starts the authorization test host with the three entities, and admin signs in so that
        // the users can be added.
        var app = await Authorization.AuthorizationTests.StartAsync([site, pump, fan]);
        SignIn(app, "admin");
        await AddUserAsync(app, "bob", [], new HierarchyNodeProfileAssociation(site.Id, [nameof(DefaultProfileDefinitions.Manager)]));
        // Manager on the pump, Operator on the fan and nothing on the site.
        await AddUserAsync(app, "alice", [], new(pump.Id, [nameof(DefaultProfileDefinitions.Manager)]), new(fan.Id, [nameof(DefaultProfileDefinitions.Operator)]));

        // Admin is still signed in, so each test signs in the user it needs.
        return app;
    }

    private static IEntityCommentService Service(WebApplication app)
    {
        // Resolved from a new scope on each call.
        return app.Services.CreateScope().ServiceProvider.GetRequiredService<IEntityCommentService>();
    }

    private async Task<(EntityCommentModel Leak, EntityCommentModel Seal, EntityCommentModel Noise)> CreateThreeAsync(IEntityCommentService comments)
    {
        // Start hours 2, 1 and 0 give Leak the latest start and Noise the earliest, so sorting by
        // start time has a defined order.
        return (await comments.CreateAsync(Comment(site.Id, "Leak", "Incident", 2), Criteria.HierarchyName),
                await comments.CreateAsync(Comment(pump.Id, "Seal", "Maintenance", 1), Criteria.HierarchyName),
                await comments.CreateAsync(Comment(fan.Id, "Noise", "Observation", 0), Criteria.HierarchyName));
    }

    private static EntityCommentModel Comment(Guid entity, string title, string category = "Maintenance", int hours = 0)
    {
        // Content is the title followed by " seen", so "Seal" gives "Seal seen", as the audit and
        // export asserts expect.
        return new() { Category = category, Title = title, Content = title + " seen", EntityId = entity, StartTime = Start.AddHours(hours), EndTime = Start.AddHours(hours + 2) };
    }

    private static string Titles(EntityCommentsResultModel result)
    {
        return string.Join(",", result.Comments.Select(comment => comment.Title));
    }
}
