/*
 * Exercises the audit log service and repository, registered as the runtime registers them,
 * against the shared test database. The constructor builds a provider with the
 * configuration-version audit types, the runtime and the audit log services, then empties the
 * audit table. Tests either log through IAuditLogService and read back through its query, or write
 * rows directly through IAuditLogRepository to check the query's filtering and ordering.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.Database;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.Foundation.Audit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Em2s.Tests.Audit;

/// <summary>
/// The audit log as the program joins it, on the local PostgreSQL with the schema applied and the
/// audit table emptied.
/// </summary>
[Collection("Database")]
public class AuditLogServiceTests
{
    /// <summary>
    /// An action whose category is never registered. It shows how unknown keys are displayed and
    /// which parameters are refused.
    /// </summary>
    private static readonly AuditLogActionDefinition UnregisteredAction = AuditLogActionDefinition.Create(
        AuditLogCategory.Create("TestCategory", LocalizableString.FromString("Tests")), "TestAction", LocalizableString.FromString("Test {0}"));

    private readonly ServiceProvider provider;
    private readonly IAuditLogService auditLogService;

    public AuditLogServiceTests()
    {
        IConfiguration configuration = TestDatabase.Configuration;
        var services = new ServiceCollection().AddLogging().AddSingleton(configuration);

        // Registered before AddAuditLog, the order in which registrations used to be lost.
        new RuntimeInitializationContext(services, configuration).RegisterConfigurationVersionAuditLogTypes();
        services.AddEm2sRuntime(configuration);
        services.AddAuditLog();
        services.AddAuditLogDependencies();
        provider = services.BuildServiceProvider();

        // The table is emptied after the provider is built, so each test sees only its own
        // entries.
        TestDatabase.Reset("audit_log");
        auditLogService = provider.GetRequiredService<IAuditLogService>();
    }

    [Fact]
    public async Task LoggedEntryIsReadBackWithItsTranslatedNames()
    {
        // The arguments fill the action's format placeholders in order: "Version 1", the count 2,
        // then "Version 2", as the expected text shows.
        await auditLogService.LogForUserAsync(ConfigurationVersionAuditLogDefinitions.ConfigurationVersionApplied, "alice", "Version 1", 2, "Version 2");

        // Assert.Single also proves that one logging call stored exactly one row.
        var log = Assert.Single(await auditLogService.GetLogsAsync(new AuditLogQuery()));

        Assert.Equal("alice", log.User);
        Assert.Equal(("ConfigurationVersionLog", "Configuration versions"), (log.CategoryKey, log.Category));
        Assert.Equal(("ConfigurationVersionApplied", "Configuration version Version 1 applied with 2 warning(s); version Version 2 opened."), (log.ActionKey, log.Action));
    }

    [Fact]
    public async Task UnregisteredActionShowsItsRawKeys()
    {
        await auditLogService.LogForUserAsync(UnregisteredAction, "alice", "value");

        var log = Assert.Single(await auditLogService.GetLogsAsync(new AuditLogQuery()));

        // Without a registration, the category and action display names fall back to the raw keys
        // given to Create, not the localizable strings.
        Assert.Equal(("TestCategory", "TestAction"), (log.Category, log.Action));
    }

    /// <summary>
    /// Each value is passed as the only format parameter and must make logging throw
    /// ArgumentException: null, a bool, and a DateTime whose Kind is Local.
    /// </summary>
    public static TheoryData<object?> RefusedParameters => new()
    {
        null,
        true,
        new DateTime(2025, 3, 1, 8, 0, 0, DateTimeKind.Local),
    };

    [Theory]
    [MemberData(nameof(RefusedParameters))]
    public async Task RefusedParameterStoresNothing(object? parameter)
    {
        await Assert.ThrowsAsync<ArgumentException>(() => auditLogService.LogForUserAsync(UnregisteredAction, "alice", parameter!));

        // A refused call must leave no row behind.
        Assert.Empty(await auditLogService.GetLogsAsync(new AuditLogQuery()));
    }

    [Fact]
    public async Task QuerySelectsTheTimeRangeAndUserNewestFirst()
    {
        var first = new DateTime(2025, 3, 1, 8, 0, 0, DateTimeKind.Utc);
        var second = first.AddHours(1);
        // The repository is resolved from a scope that ends with the test.
        using var scope = provider.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IAuditLogRepository>();
        await repository.CreateAsync(new AuditLogModel { LogTime = first, User = "alice", CategoryKey = "C", ActionKey = "A" });
        await repository.CreateAsync(new AuditLogModel { LogTime = second, User = "alice", CategoryKey = "C", ActionKey = "A" });
        await repository.CreateAsync(new AuditLogModel { LogTime = second, User = "bob", CategoryKey = "C", ActionKey = "A" });

        // Rows: the first user at first and second, the other user at second. Filtering by the
        // first user returns both of their rows, newest first.
        var all = await repository.GetLogsAsync(new AuditLogQuery { User = "alice" });
        // From = second keeps only the row at second, so the From bound is inclusive.
        var fromSecond = await repository.GetLogsAsync(new AuditLogQuery { From = second, User = "alice" });
        // To = second with no user keeps only the row at first, so the To bound is exclusive and
        // both rows at second drop out.
        var beforeSecond = await repository.GetLogsAsync(new AuditLogQuery { To = second });

        Assert.Equal([second, first], all.Select(log => log.LogTime));
        Assert.Equal([second], fromSecond.Select(log => log.LogTime));
        Assert.Equal([first], beforeSecond.Select(log => log.LogTime));
    }
}
