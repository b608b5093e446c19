/*
 * Tests authorization and hierarchy views in the real web host. StartAsync resets the tables
 * involved and starts the runtime host with an administrator defined in settings. It registers the
 * hierarchy test entity types as root and navigation entities, saves the given entities into the
 * current configuration version and applies it. An optional probe answers at /probe after the
 * program's middleware, so HTTP requests with Basic credentials report what the checker grants
 * inside a request. SignIn instead sets the ambient HttpContext, so service calls made outside a
 * request see that user.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Em2s.Tests.Hierarchy;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime.Services;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.Foundation.Hierarchy;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.UserManagement;
using Lordetro.Em2s.Identity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Em2s.Tests.Runtime;

namespace Em2s.Tests.Authorization;

/// <summary>
/// What users are granted, in the program's host: a site holding a pump and a fan (the hierarchy
/// tests' entity types), the administrator "admin" from the settings, other users added through the
/// user management.
/// </summary>
[Collection("Database")]
public class AuthorizationTests
{
    /// <summary>
    /// One site with two equipment children, built per test instance, so each test gets fresh
    /// entities.
    /// </summary>
    private readonly HierarchyTests.Site site = new() { Name = "North" };
    private readonly HierarchyTests.Equipment pump;
    private readonly HierarchyTests.Equipment fan;

    public AuthorizationTests()
    {
        // Parents are assigned in the constructor because a field initializer cannot refer to the
        // instance field site.
        pump = new() { Name = "Pump", Parent = site };
        fan = new() { Name = "Fan", Parent = site };
    }

    [Fact]
    public async Task EachRequestIsGrantedWhatTheUsersRolesAndProfilesGive()
    {
        // The three nodes checked for manual data entry: the pump, the instance behind the pump's
        // Power property, and the fan. Their results form the last three digits of the probe
        // output.
        Guid[] nodes = [pump.Id, pump.Power!.Instance!.Id, fan.Id];
        await using var app = await StartAsync([site, pump, fan], async services =>
        {
            var checker = services.GetRequiredService<IAuthorizationChecker>();
            // These give the first two digits: whether the current user is administrator, and
            // whether they may access the configurator in edition.
            var granted = new List<bool> { await checker.IsCurrentUserAdmin(), await checker.IsGrantedAsync(PlatformApplicationPermissions.AccessConfiguratorInEdition) };

            foreach (var node in nodes)
            {
                granted.Add(await checker.IsGrantedAsync(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry, new SecurableHierarchyNode(node)));
            }

            // Read inside the request to show which user the middleware authenticated and whether
            // the per-request profile cache was set.
            var user = services.GetRequiredService<CurrentUserAuthorizationInfoCache>().Current!.User!.Identity?.Name;
            var cached = services.GetRequiredService<CurrentUserProfilesByNodeCacheContainer>().Current is not null;

            // The output is the user name, the cache flag, then one digit per check, with 1
            // meaning granted.
            return $"{user} {cached} {string.Concat(granted.Select(g => g ? 1 : 0))}";
        });
        // The profile and user creation that follows runs as the administrator.
        SignIn(app, "admin");
        var readers = await app.Services.GetRequiredService<IProfileManagementService>()
            .CreateAsync(new() { DisplayName = "Pump readers", Permissions = [PlatformHierarchicalPermissions.TimeSeriesManualDataEntry.Name] });
        await AddUserAsync(app, "alice", [], new HierarchyNodeProfileAssociation(pump.Id, [readers.Id]));
        await AddUserAsync(app, "bob", [nameof(DefaultRoleDefinitions.Configurator)]);

        // The user with the profile on the pump is granted manual entry on the pump and on its
        // Power instance, but not on the fan. Neither of the two global permissions is granted.
        Assert.Equal("alice True 00110", await RequestAsync(app, "alice"));
        // The Configurator role grants only configurator access.
        Assert.Equal("bob True 01000", await RequestAsync(app, "bob"));
        Assert.Equal("admin True 11111", await RequestAsync(app, "admin"));
        // Without credentials the name is empty and the cache flag is still true, but nothing is
        // granted.
        Assert.Equal(" True 00000", await RequestAsync(app, null));
    }

    [Fact]
    public async Task HierarchyViewsShowEachUserTheBranchesOfTheirProfilesAndLeaveTheTreeAsItIs()
    {
        await using var app = await StartAsync([site, pump, fan]);
        var hierarchies = app.Services.GetRequiredService<IHierarchyService>();
        var views = app.Services.GetRequiredService<IHierarchyViewFactory>();
        var workspace = hierarchies.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        var userManagement = hierarchies.GetDefinition(DefaultHierarchyDefinitions.UserManagementHierarchy);
        var root = hierarchies.GetRootNode(workspace);
        SignIn(app, "admin");
        var viewers = await app.Services.GetRequiredService<IProfileManagementService>().CreateAsync(new() { DisplayName = "Viewers" });
        // The Manager profile is bound to the pump by name; the newly created profile is bound to
        // the fan by its id.
        await AddUserAsync(app, "alice", [], new(pump.Id, [nameof(DefaultProfileDefinitions.Manager)]), new(fan.Id, [viewers.Id]));

        // For the administrator the filtered view returns the very same root object as the
        // unfiltered tree.
        Assert.Same(root, hierarchies.GetRootNode(workspace, views.Create(new() { HierarchyDefinition = workspace })));
        SignIn(app, "alice");
        // The user's two branches share no single profile node, so a virtual temporary root holds
        // both the pump and the fan.
        var visible = hierarchies.GetRootNode(workspace, views.Create(new() { HierarchyDefinition = workspace }));
        // The user-management view keeps only the node where the user holds Manager, with no
        // children shown.
        var managed = hierarchies.GetRootNode(userManagement, views.Create(new() { HierarchyDefinition = userManagement }));
        // The manual-data filter view roots at the pump and keeps two children beneath it.
        var manualData = hierarchies.GetRootNode(workspace, views.Create(new() { Name = WorkspaceManualDataFilterHierarchyView.Name }));

        Assert.Equal((VirtualRootHierarchyNode.DefaultTemporaryRootNodeId, 2), (visible.Id, visible.Children.Count));
        Assert.Equal((pump.Id, 0), (managed.Id, managed.Children.Count));
        Assert.Equal((pump.Id, 2), (manualData.Id, manualData.Children.Count));
        // Filtering does not change the shared tree: the unfiltered root is the same object, and
        // its children and the pump's ancestor chain are intact.
        Assert.Same(root, hierarchies.GetRootNode(workspace));
        Assert.Equal(["Fan", "Pump"], root.Children.Select(child => child.Name).Order());
        Assert.Equal(["North", "Pump"], root.Find(pump.Id)!.GetAncestors().Nodes.Select(node => node.Name));

        SignIn(app, "admin");
        // Deleting the profile removes the user's association with the fan, leaving only the pump.
        await app.Services.GetRequiredService<IProfileManagementService>().DeleteAsync(viewers.Id);
        Assert.Equal([pump.Id], (await app.Services.GetRequiredService<IUserManagementService>().GetUserAsync("alice"))!.Profiles.Select(node => node.NodeId));
        SignIn(app, "alice");
        // With one branch left, the workspace view roots directly at the pump instead of at a
        // virtual root.
        Assert.Equal(pump.Id, hierarchies.GetRootNode(workspace, views.Create(new() { HierarchyDefinition = workspace })).Id);
    }

    /// <summary>
    /// The host with the entities applied; a request to /probe answers what the probe gives, read
    /// after the program's middlewares.
    /// </summary>
    internal static async Task<WebApplication> StartAsync(EntityBase[] entities, Func<IServiceProvider, Task<string>>? probe = null)
    {
        // These tables are emptied before the host starts, so configuration and user data from
        // earlier tests cannot leak in.
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "user_defined_profile", "user_role", "user_node_profile");
        // Command-line settings define the administrator account, its password, and the em2s
        // application it uses and administers.
        var app = await RuntimeHostTests.StartAsync(
            ["--Identity:Users:0:UserName=admin", "--Identity:Users:0:Password=admin-pw", "--Identity:Users:0:Applications:0=em2s", "--Identity:Users:0:AdministeredApplications:0=em2s"],
            runtime =>
            {
                runtime.Services.AddSingleton(new HierarchyRootEntityRegistration(typeof(HierarchyTests.Site)));
                runtime.Services.AddSingleton(new HierarchyNavigationEntityRegistration(typeof(HierarchyTests.EquipmentBase)));
                // A startup filter that adds the probe endpoint after all the other middleware.
                runtime.Services.AddSingleton<IStartupFilter>(new Probe(probe));
            });
        var configuration = app.Services.GetRequiredService<IConfigurationApplication>();

        // The repository is disposed before ApplyAsync applies the current version holding the
        // saved entities.
        using (IConfigurationRepository repository = configuration.RepositoriesFactory.CreateConfigurationRepository(configuration.VersionManager.GetCurrent()!))
        {
            repository.Save(entities);
        }

        await app.Services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync();

        return app;
    }

    /// <summary>
    /// Makes the user, as the identity stand-in signs them in, the current user of the calls that
    /// follow.
    /// </summary>
    internal static void SignIn(WebApplication app, string user)
    {
        // The null-forgiving operator means an unknown name fails on the next line.
        var account = app.Services.GetRequiredService<IdentityUserStore>().Find(user)!;
        // The identity carries the name claim plus one application-administrator claim for each
        // application the account administers.
        ClaimsIdentity identity = new([new(ClaimTypes.Name, account.UserName),
            .. account.AdministeredApplications.Select(application => new Claim(IdentityClaimsExtensions.ApplicationAdministratorClaimType, application))], "Test");
        // Replacing the accessor's context makes this user current for later service calls, until
        // the next SignIn.
        app.Services.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = new(identity) };
    }

    /// <summary>
    /// The password is the user's name followed by "-pw".
    /// </summary>
    internal static Task<User> AddUserAsync(WebApplication app, string user, string[] roles, params HierarchyNodeProfileAssociation[] profiles)
    {
        // Roles are given by name. Each profile association binds profile ids or names to one
        // hierarchy node.
        return app.Services.GetRequiredService<IUserManagementService>()
            .AddAsync(new() { UserName = user, FirstName = user.ToUpperInvariant(), IsActive = true, Roles = roles, Profiles = profiles }, user + "-pw");
    }

    private static async Task<string> RequestAsync(WebApplication app, string? user)
    {
        using var client = new HttpClient();

        if (user is not null)
        {
            // The credentials follow the password convention of AddUserAsync. When the user is
            // null, no header is sent and the request is anonymous.
            client.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{user}-pw")));
        }

        // Sends the request to the first address the server bound.
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

        return await client.GetStringAsync(address + "/probe");
    }

    private sealed class Probe(Func<IServiceProvider, Task<string>>? probe) : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            // The rest of the pipeline is configured first, so the terminal handler runs after the
            // program's middlewares.
            next(app);
            // With no probe, the response body is empty.
            app.Run(async context => await context.Response.WriteAsync(probe is null ? string.Empty : await probe(context.RequestServices)));
        };
    }
}
