/*
 * Starts the program with two users, connects SignalR clients to the message area hub, some with
 * Basic credentials and some without, and checks what each client receives. A signed-in connection
 * first gets the list of active notices: user notices before system ones, with system texts
 * rendered in the user's saved language. Later system or user notices are pushed one at a time and
 * read in arrival order. System notices go through the message area service, user notices through
 * the publisher or straight into the database. The three tables involved are emptied before each
 * test.
 */
using System.Globalization;
using System.Text;
using System.Threading.Channels;
using Em2s.Tests.Runtime;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime.License;
using Lordetro.Em2s.Application.Foundation.MessageArea;
using Lordetro.Em2s.Application.MessageArea;
using Lordetro.Em2s.Application.Settings;
using Lordetro.Em2s.Application.Web.API.MessageArea;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Em2s.Tests.MessageArea;

/// <summary>
/// The message area hub of the running program, with SignalR clients signed in through the
/// identity stand-in (HTTP Basic, users from the settings).
/// </summary>
[Collection("Database")]
public class MessageAreaHubTests
{
    /// <summary>
    /// Parameter of every system notice built here. Each culture's G format of it goes into the
    /// expected message text.
    /// </summary>
    private static readonly DateTime Expiry = new(2025, 6, 1, 12, 0, 0, DateTimeKind.Utc);
    private static readonly MessageAreaNotificationDefinition Definition = LicenseExpirationNotificationManager.LicenseExpirationNotificationDefinition;

    public MessageAreaHubTests()
    {
        TestDatabase.Reset("message_area_system_notification", "message_area_user_notification", "user_settings");
    }

    [Fact]
    public async Task SignedInConnectionReceivesTheActiveNoticesInItsLanguage()
    {
        await using var app = await StartAsync();
        // Alice's saved culture decides the language of her system notice text.
        SaveLanguage(app, "alice", "fr-FR");
        await InsertUserNoticeAsync("Maintenance tonight");
        var id = await Service(app).CreateNotificationAsync(Notice());

        await using var anonymous = await Client.ConnectAsync(app, null);
        await using var alice = await Client.ConnectAsync(app, "alice");
        // Completes with the first active list sent to alice; the wait fails after ten seconds.
        var active = await alice.Active.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // The user notice comes first, with its raw text, followed by the system notice rendered
        // in French.
        Assert.Equal(["Maintenance tonight", Text("fr-FR")], active.Select(notice => notice.Message));
        Assert.NotNull(active[0].StartDate);
        Assert.Equal((id, NotificationSeverity.Critical), (active[1].Id, active[1].Severity));
        // The anonymous connection never gets an active list, so its task stays incomplete.
        Assert.False(anonymous.Active.Task.IsCompleted);
    }

    [Fact]
    public async Task SystemNoticeIsStoredReadBackUpdatedAndPushedInEachLanguage()
    {
        await using var app = await StartAsync();
        SaveLanguage(app, "alice", "fr-FR");
        SaveLanguage(app, "bob", "en-US");
        await using var alice = await Client.ConnectAsync(app, "alice");
        await using var bob = await Client.ConnectAsync(app, "bob");
        // Both initial lists have arrived before the notice is created below.
        await Task.WhenAll(alice.Active.Task, bob.Active.Task).WaitAsync(TimeSpan.FromSeconds(10));
        var service = Service(app);

        var id = await service.CreateNotificationAsync(Notice());

        // One creation pushes the same id to both clients, each with the text in its own culture.
        Assert.Equal((id, Text("fr-FR")), Read(await alice.NextAsync()));
        Assert.Equal((id, Text("en-US")), Read(await bob.NextAsync()));
        var stored = Assert.Single(await service.GetNotificationsAsync(Query(DateTime.UtcNow)));
        // The stored parameter reads back as the same DateTime that was written.
        Assert.Equal((id, Definition, Expiry), (stored.Id, stored.Definition, (DateTime)stored.Parameters[0]));
        // The notice ends an hour after creation, so a query two hours ahead finds nothing.
        Assert.Empty(await service.GetNotificationsAsync(Query(DateTime.UtcNow.AddHours(2))));

        // A copy with only the severity changed. The update is persisted and pushed again to both
        // clients.
        await service.UpdateNotificationAsync(stored with { Severity = NotificationSeverity.Warning });

        Assert.Equal(NotificationSeverity.Warning, (await alice.NextAsync()).Severity);
        Assert.Equal(NotificationSeverity.Warning, (await bob.NextAsync()).Severity);
        Assert.Equal(NotificationSeverity.Warning, Assert.Single(await service.GetNotificationsAsync(Query(DateTime.UtcNow))).Severity);

        var unknown = MessageAreaNotificationDefinition.Create("test.unknown", LocalizableString.FromString("Unknown"));
        // A notice under a definition the service does not know can still be stored, but reading
        // it back throws.
        await service.CreateNotificationAsync(SystemMessageAreaNotification.Create(Guid.NewGuid(), unknown, NotificationSeverity.Information, DateTime.UtcNow.AddHours(1), []));
        await Assert.ThrowsAsync<NotificationDefinitionNotFoundException>(() =>
            service.GetNotificationsAsync(new SystemMessageAreaNotificationQuery { DefinitionKeys = [unknown.Key], Time = DateTime.UtcNow }));
    }

    [Fact]
    public async Task UserNoticeReachesEveryConnectionAndAnEmptyOneIsDropped()
    {
        await using var app = await StartAsync();
        await using var anonymous = await Client.ConnectAsync(app, null);
        await using var alice = await Client.ConnectAsync(app, "alice");
        await alice.Active.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var publisher = app.Services.GetRequiredService<IMessageAreaNotificationPublisher>();

        // The empty notice is sent first. Each client reads pushes in arrival order, so getting
        // the second notice next shows the empty one was never delivered.
        await publisher.NotifyAsync(UserNotice(string.Empty));
        await publisher.NotifyAsync(UserNotice("Maintenance tonight"));

        Assert.Equal("Maintenance tonight", (await alice.NextAsync()).Message);
        // User notices reach the anonymous connection too, unlike the active list sent on connect.
        Assert.Equal("Maintenance tonight", (await anonymous.NextAsync()).Message);
    }

    /// <summary>
    /// Each password follows the user-password pattern that ConnectAsync builds its credentials
    /// from.
    /// </summary>
    private static Task<WebApplication> StartAsync() =>
        RuntimeHostTests.StartAsync(["--Em2s:Mode=Minimal", "--Em2s:TimeZone=UTC",
                                     "--Identity:Users:0:UserName=alice", "--Identity:Users:0:Password=alice-password",
                                     "--Identity:Users:1:UserName=bob", "--Identity:Users:1:Password=bob-password"], _ => { });

    private static IMessageAreaService Service(WebApplication app) => app.Services.GetRequiredService<IMessageAreaService>();

    /// <summary>
    /// Stores the language code under the culture settings category for one user, inside a scope of
    /// its own.
    /// </summary>
    private static void SaveLanguage(WebApplication app, string user, string languageCode)
    {
        using var scope = app.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IUserSettingsService>().SaveUserSettings(
            user, UserSettingsCategories.CultureUserSettingsCategories.Id, new CultureUserSettings { LanguageCode = languageCode });
    }

    /// <summary>
    /// Critical system notice that ends an hour from now and carries Expiry as its only parameter.
    /// </summary>
    private static SystemMessageAreaNotification Notice() =>
        SystemMessageAreaNotification.Create(Guid.NewGuid(), Definition, NotificationSeverity.Critical, DateTime.UtcNow.AddHours(1), [Expiry]);

    private static SystemMessageAreaNotificationQuery Query(DateTime time) => new() { DefinitionKeys = [Definition.Key], Time = time };

    private static UserMessageAreaNotification UserNotice(string message) => new()
    {
        Id = Guid.NewGuid(), Message = message, Severity = NotificationSeverity.Information,
        StartDate = DateTime.UtcNow, EndDate = DateTime.UtcNow.AddHours(1),
    };

    /// <summary>
    /// Builds the expected message. A culture starting with fr picks the French text and any other
    /// picks the English one; both hold Expiry in that culture's G format.
    /// </summary>
    private static string Text(string culture)
    {
        var date = Expiry.ToString("G", CultureInfo.GetCultureInfo(culture));

        return culture.StartsWith("fr")
            ? $"La licence a expiré le {date}. Certaines fonctions ne sont plus disponibles."
            : $"The licence expired on {date}. Some features are no longer available.";
    }

    private static (Guid, string) Read(MessageAreaNotification notice) => (notice.Id, notice.Message);

    /// <summary>
    /// User notices are written by the management side, which is not part of the program yet.
    /// </summary>
    private static async Task InsertUserNoticeAsync(string message)
    {
        await using var connection = new NpgsqlConnection(TestDatabase.ConnectionString);
        await connection.OpenAsync();
        // Positional insert, so the values follow the table's column order: id, message, the
        // literal 0, a start a minute ago and an end in an hour. This makes the notice active now.
        await using var command = new NpgsqlCommand(
            "INSERT INTO message_area_user_notification VALUES (@id, @message, 0, @start, @end)", connection);
        command.Parameters.AddWithValue("id", Guid.NewGuid());
        command.Parameters.AddWithValue("message", message);
        command.Parameters.AddWithValue("start", DateTime.UtcNow.AddMinutes(-1));
        command.Parameters.AddWithValue("end", DateTime.UtcNow.AddHours(1));
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Wraps one hub connection. The first active list completes Active, and each notice pushed
    /// later is queued for NextAsync.
    /// </summary>
    private sealed class Client : IAsyncDisposable
    {
        /// <summary>
        /// The channel is unbounded, so TryWrite in the handler does not drop notices while the
        /// channel is open.
        /// </summary>
        private readonly Channel<MessageAreaNotification> received = Channel.CreateUnbounded<MessageAreaNotification>();
        private readonly HubConnection connection;

        private Client(HubConnection connection)
        {
            this.connection = connection;
            // The handlers are registered in the constructor, before StartAsync, so the list sent
            // right after connecting is not missed. TrySetResult ignores any later lists.
            connection.On<MessageAreaNotification[]>(nameof(IMessageAreaClient.ReceiveActiveNotifications), notices => Active.TrySetResult(notices));
            connection.On<MessageAreaNotification>(nameof(IMessageAreaClient.ReceiveNotification), notice => received.Writer.TryWrite(notice));
        }

        /// <summary>
        /// Continuations run asynchronously, so test code awaiting Active does not run on the
        /// connection's receive callback.
        /// </summary>
        public TaskCompletionSource<MessageAreaNotification[]> Active { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public static async Task<Client> ConnectAsync(WebApplication app, string? user)
        {
            // First address the running server listens on; the app must be started on a real
            // server for this address to exist.
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            var client = new Client(new HubConnectionBuilder()
                .WithUrl(address + "/hubs/message-area", options =>
                {
                    if (user is not null)
                    {
                        // The credentials are user:user-password. A null user sends no header and
                        // connects anonymously.
                        options.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{user}-password"));
                    }
                })
                .Build());
            await client.connection.StartAsync();

            return client;
        }

        /// <summary>
        /// Next pushed notice in arrival order. Throws TimeoutException if nothing arrives within
        /// ten seconds.
        /// </summary>
        public async Task<MessageAreaNotification> NextAsync() =>
            await received.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));

        public ValueTask DisposeAsync() => connection.DisposeAsync();
    }
}
