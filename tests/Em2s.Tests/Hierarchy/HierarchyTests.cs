/*
 * Builds the hierarchies from a saved and applied configuration version in the program's host and
 * checks what each one shows. StartWithSiteAsync registers Site as the root type and EquipmentBase
 * for navigation. It plugs one UserAuthorization object in as three authorization and identity
 * services and registers the attached temperature series and the Maintenance property. It then
 * saves the site, both equipments and three series and applies the version. Tests read the trees
 * through the hierarchy service, reapply after saving another site to see a rebuild, and change
 * the authorized nodes to change what a user view shows.
 */
using System.Security.Claims;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.Foundation.Hierarchy;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Identity;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Hierarchy;

/// <summary>
/// The hierarchies of a site holding two equipments, built by the program's host from the applied
/// version, with entity types a module would define.
/// </summary>
[Collection("Database")]
public class HierarchyTests
{
    /// <summary>
    /// Site and Equipment assign their own ids, so the expected ids are known before anything is
    /// saved.
    /// </summary>
    private readonly Site site = new() { Name = "North" };
    private readonly Equipment pump;
    private readonly Equipment fan;
    private readonly ScalarTimeSeries flow = new() { Id = Guid.NewGuid(), Name = "Flow" };
    /// <summary>
    /// The limit tag is what the templating query below selects on.
    /// </summary>
    private readonly ScalarTimeSeries flowLimit = new() { Id = Guid.NewGuid(), Name = "Flow limit", Tags = ["limit"] };
    /// <summary>
    /// Attached to the fan through its Parent and found by the registered temperature tag.
    /// </summary>
    private readonly ScalarTimeSeries temperature = new() { Id = Guid.NewGuid(), Name = "Fan temperature", Tags = ["temperature"] };
    /// <summary>
    /// One instance serves as three services, so setting its Nodes changes what the user view shows
    /// without a restart.
    /// </summary>
    private readonly UserAuthorization authorization = new();
    /// <summary>
    /// Kept so that a test can check that the merged metadata holds this exact instance.
    /// </summary>
    private readonly EntityTemplatePropertyMetadata measuredModel = new("Model");

    public HierarchyTests()
    {
        // Resets the tables these tests write to: configuration, time series, simulation and
        // audit.
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
        // The flow series references the limit, which then shows as the child of the flow node in
        // the workspace.
        flow.CriticalUpperThresholdReference = new(flowLimit);
        // The pump keeps the default embedded Power and one reading, and adds the tag main and a
        // reference to the flow series.
        pump = new Equipment { Name = "Pump", Parent = site, Tags = ["main"], Flow = new(flow) };
        // The fan drops Power and the readings, leaving only the attached temperature series under
        // it.
        fan = new Equipment { Name = "Fan", Parent = site, Power = null, Readings = [] };
        temperature.Parent = fan;
    }

    [Fact]
    public async Task WorkspaceShowsEntitiesWithTheirSeriesAndIsRebuiltForANewVersion()
    {
        await using var app = await StartWithSiteAsync();
        var hierarchies = app.Services.GetRequiredService<IHierarchyService>();
        var workspace = hierarchies.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);

        // With a single Site saved, the site itself is the root.
        var root = hierarchies.GetRootNode(workspace);

        Assert.Equal(site.Id, root.Id);
        Assert.Equal(["Fan", "Pump"], root.Children.Select(c => c.Name).Order());
        var pumpNode = Child(root, "Pump");
        // Series nodes are matched by property path, where Readings[0] is the list's first
        // element.
        Assert.Equal(["Flow", "Power", "Readings[0]"], pumpNode.Children.Select(Path).Order());
        Assert.Equal(pump.Power!.Instance!.Id, Child(pumpNode, "Power").Id);
        var flowNode = Child(pumpNode, "Flow");
        // The referenced flow series gets a node id of its own, unlike the embedded Power, whose
        // node carries the instance id. The data source uses the node id as its identifier.
        Assert.NotEqual(flow.Id, flowNode.Id);
        Assert.Equal(flowNode.Id, ((IDataSourceHierarchyNode)flowNode.Node).DataSource!.Identifier);
        Assert.Equal(["Flow limit"], flowNode.Children.Select(c => c.Name));
        // The fan's only child is the attached series, shown under its tag.
        Assert.Equal(["temperature"], Child(root, "Fan").Children.Select(Path));

        Save(app, new Site { Name = "South" });
        // Applying the version rebuilds the hierarchies.
        await app.Services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync();
        var newRoot = hierarchies.GetRootNode(workspace);

        // Two root sites are placed under a virtual root with a fixed temporary id.
        Assert.Equal(VirtualRootHierarchyNode.DefaultTemporaryRootNodeId, newRoot.Id);
        Assert.Equal(["North", "South"], newRoot.Children.Select(c => c.Name).Order());
        Assert.Equal(flowNode.Id, newRoot.Find(flowNode.Id)?.Id);
        // Node ids survive the rebuild, but the node objects are new.
        Assert.NotSame(flowNode, newRoot.Find(flowNode.Id));
    }

    [Fact]
    public async Task NavigationAndUserManagementShowTheRegisteredTypesSortedByName()
    {
        await using var app = await StartWithSiteAsync();
        var hierarchies = app.Services.GetRequiredService<IHierarchyService>();

        foreach (var name in new[] { DefaultHierarchyDefinitions.NavigationHierarchy, DefaultHierarchyDefinitions.UserManagementHierarchy })
        {
            var root = hierarchies.GetRootNode(hierarchies.GetDefinition(name));

            // These hierarchies show only the registered entity types, so series get no nodes and
            // the equipments are leaves.
            Assert.Equal(site.Id, root.Id);
            // No Order is applied here, so the hierarchy itself returns the children sorted by
            // name.
            Assert.Equal(["Fan", "Pump"], root.Children.Select(c => c.Name));
            Assert.All(root.Children, c => Assert.Empty(c.Children));
        }

        // The navigation hierarchy embeds no view type.
        Assert.Null(hierarchies.GetDefinition(DefaultHierarchyDefinitions.NavigationHierarchy).EmbeddedHierarchyViewType);
        Assert.Equal(typeof(UserManagementFilteredHierarchyView), hierarchies.GetDefinition("usermanagement").EmbeddedHierarchyViewType);
        // An unknown definition name throws.
        Assert.Throws<InvalidOperationException>(() => hierarchies.GetDefinition("Unknown"));
        Save(app, new Site { Name = "East" });
        await app.Services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync();
        var navigation = hierarchies.GetRootNode(hierarchies.GetDefinition(DefaultHierarchyDefinitions.NavigationHierarchy));
        // With a second site the navigation root becomes virtual and the sites are sorted by name,
        // East before North.
        Assert.Equal(["East", "North"], navigation.Children.Select(c => c.Name));
    }

    [Fact]
    public async Task NodesPathsAndViewsAreReadThroughTheService()
    {
        await using var app = await StartWithSiteAsync();
        var hierarchies = app.Services.GetRequiredService<IHierarchyService>();
        var factory = app.Services.GetRequiredService<IHierarchyViewFactory>();
        var workspace = hierarchies.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);

        // GetNode returns null, not an exception, for an id that is not in the tree.
        Assert.Equal("Pump", hierarchies.GetNode(workspace, pump.Id)?.Name);
        Assert.Null(hierarchies.GetNode(workspace, Guid.NewGuid()));
        // The path runs from the root down to the pump's embedded Power series.
        Assert.Equal(["North", "Pump", "Power"], hierarchies.GetEntityPath(workspace, pump.Power!.Instance!.Id).Nodes.Select(n => n.Name));
        // A known view name selects the view without a definition.
        Assert.IsType<WorkspaceManualDataFilterHierarchyView>(factory.Create(new() { Name = "EM2S.workspaceManualDataFilter" }));
        // For an unrecognized name, the user management definition still yields its filtered view.
        Assert.IsType<UserManagementFilteredHierarchyView>(factory.Create(new() { Name = "none", HierarchyDefinition = hierarchies.GetDefinition(DefaultHierarchyDefinitions.UserManagementHierarchy) }));
        // Given only the workspace definition, the factory returns the user-filtered view.
        var userView = factory.Create(new() { HierarchyDefinition = workspace });
        Assert.IsType<UserFilteredHierarchyView>(userView);

        // With no authorized nodes and every permission denied, the view is empty.
        Assert.Empty(hierarchies.GetRootNode(workspace, userView).Children);
        authorization.Nodes = [pump.Id, fan.Id];
        var visible = hierarchies.GetRootNode(workspace, userView);

        // The visible pump and fan become siblings under a virtual root, and the site, where the
        // user has no profile, is left out.
        Assert.Equal(VirtualRootHierarchyNode.DefaultTemporaryRootNodeId, visible.Id);
        Assert.Equal(["Fan", "Pump"], visible.Children.Select(c => c.Name).Order());
        // The view regroups the nodes, but they still point at the site as their parent.
        Assert.Equal(site.Id, visible.Children[0].Node.Parent?.Id);
        Assert.Equal(["North", "Pump"], hierarchies.GetEntityPath(workspace, pump.Id).Nodes.Select(n => n.Name));
        // Through the view the path starts at the virtual root, named Default, instead of at
        // North.
        Assert.Equal(["Default", "Pump"], hierarchies.GetEntityPath(workspace, pump.Id, userView).Nodes.Select(n => n.Name));
    }

    [Fact]
    public async Task TemplatesReadMergedMetadataAndQueryNodesByTypeTagAndIdentifier()
    {
        await using var app = await StartWithSiteAsync(services =>
        {
            // Model is defined both on the base class and on the interface.
            services.AddSingleton(new EntityTemplateMetadata(typeof(EquipmentBase), [new("Rating"), new("Model")]));
            services.AddSingleton(new EntityTemplateMetadata(typeof(IMeasured), [measuredModel]));
            services.AddSingleton(new EntityTemplateMetadata(typeof(Equipment), [new("Power")]));
            // NextVisit belongs to the Maintenance attached property, which is registered for
            // EquipmentBase.
            services.AddSingleton(new EntityTemplateAttachedPropertyMetadata("NextVisit", typeof(Maintenance)));
        });
        var metadata = app.Services.GetRequiredService<IEntityTemplateMetadataProvider>().GetEntityMetadata(typeof(Equipment));
        var hierarchies = app.Services.GetRequiredService<IHierarchyService>();
        var root = (EntityHierarchyNode)hierarchies.GetRootNode(hierarchies.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy)).Node;
        var query = new HierarchyTemplatingQueryService();

        // The four names merge the base class, the interface, the type itself and the attached
        // property, each name appearing once.
        Assert.Equal(["Model", "NextVisit", "Power", "Rating"], metadata.Properties.Select(p => p.PropertyName).Order());
        // The interface's Model replaces the base class's Model.
        Assert.Same(measuredModel, metadata.Properties.Single(p => p.PropertyName == "Model"));
        // Type names match regardless of case, and a base type also matches its derived types.
        Assert.Equal(["Fan", "Pump"], (await query.GetChildrenAsync(root, "equipmentbase")).Select(n => n.Name));
        Assert.Equal(["Pump"], (await query.GetDescendantsAsync(root, "Equipment", "main")).Select(n => n.Name));
        // A leading ! excludes nodes with the tag, and the leading space is ignored.
        Assert.Equal(["Fan"], (await query.GetDescendantsAsync(root, "Equipment", " !main")).Select(n => n.Name));
        Assert.Equal(["Flow limit"], (await query.GetDescendantsAsync(root, "ScalarTimeSeries", "limit")).Select(n => n.Name));
        var pumpNode = (EntityHierarchyNode)root.Children.Single(c => c.Name == "Pump");
        var fanNode = (EntityHierarchyNode)root.Children.Single(c => c.Name == "Fan");
        // Property paths match regardless of case, so power finds the embedded Power series.
        Assert.Equal(pump.Power!.Instance!.Id, (await query.GetScalarDataSourceAsync(pumpNode, "power") as ScalarTimeSeriesDataSource)?.TimeSeries.Id);
        // Indexed paths reach list elements.
        Assert.NotNull(await query.GetScalarDataSourceAsync(pumpNode, "Readings[0]"));
        // An attached series is found by its tag.
        Assert.Equal(temperature.Id, (await query.GetScalarDataSourceAsync(fanNode, "temperature") as ScalarTimeSeriesDataSource)?.TimeSeries.Id);
        // The fan's Power is null, so there is no data source.
        Assert.Null(await query.GetScalarDataSourceAsync(fanNode, "Power"));
    }

    private async Task<WebApplication> StartWithSiteAsync(Action<IServiceCollection>? services = null)
    {
        // The callback adds the test's services to the runtime's collection, and the optional
        // services delegate lets a test add more.
        var app = await StartAsync([], runtime =>
        {
            runtime.Services.AddSingleton(new HierarchyRootEntityRegistration(typeof(Site)));
            runtime.Services.AddSingleton(new HierarchyNavigationEntityRegistration(typeof(EquipmentBase)));
            runtime.Services.AddSingleton<IAuthorizationChecker>(authorization);
            runtime.Services.AddSingleton<IUserAuthorizationInfoProvider>(authorization);
            runtime.Services.AddSingleton<IIdentityService>(authorization);
            services?.Invoke(runtime.Services);
        });
        var extensions = app.Services.GetRequiredService<RuntimeEntityExtensionService>();
        // Every Equipment gets an attached scalar series, found by the tag temperature.
        extensions.RegisterAttachedScalarTimeSeries(new() { [typeof(Equipment)] = [new() { Tag = "temperature" }] });
        extensions.RegisterAttachedProperties(new() { [typeof(EquipmentBase)] = [typeof(Maintenance)] });
        // All six entities go into the current version before it is applied.
        Save(app, site, pump, fan, flow, flowLimit, temperature);
        await app.Services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync();

        return app;
    }

    private static void Save(WebApplication app, params EntityBase[] entities)
    {
        // Opens a repository on the open version and disposes of it after saving. GetCurrent must
        // not return null, so a version must be open.
        var configuration = app.Services.GetRequiredService<IConfigurationApplication>();
        using IConfigurationRepository repository = configuration.RepositoriesFactory.CreateConfigurationRepository(configuration.VersionManager.GetCurrent()!);
        repository.Save(entities);
    }

    private static HierarchyNodeView Child(HierarchyNodeView parent, string name)
    {
        // Entity nodes match by name, and series nodes also by property path.
        return parent.Children.Single(c => c.Name == name || Path(c) == name);
    }

    private static string? Path(HierarchyNodeView view)
    {
        // Null for any other kind of node.
        return (view.Node as WorkspaceEntityHierarchyNode)?.EntityPropertyPath;
    }

    public sealed class Site : EntityBase
    {
        public Site() => Id = Guid.NewGuid();
    }

    public interface IMeasured;

    public abstract class EquipmentBase : EntityBase;

    public sealed class Equipment : EquipmentBase, IMeasured
    {
        public Equipment() => Id = Guid.NewGuid();

        /// <summary>
        /// Creates a new embedded series by default, so each Equipment owns a distinct Power
        /// instance.
        /// </summary>
        public EntityReference<ScalarTimeSeries>? Power { get; set; } = new(new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "Power" }, isEmbedded: true);

        public EntityReference<ScalarTimeSeries>? Flow { get; set; }

        /// <summary>
        /// One reading by default.
        /// </summary>
        public List<ScalarTimeSeries> Readings { get; set; } = [new() { Id = Guid.NewGuid(), Name = "Reading" }];
    }

    public sealed class Maintenance : AttachedProperty;

    /// <summary>
    /// The current user, neither administrator nor holding profiles except on the given nodes.
    /// </summary>
    private sealed class UserAuthorization : IAuthorizationChecker, IUserAuthorizationInfoProvider, IIdentityService
    {
        /// <summary>
        /// Ids of the nodes the user holds profiles on, each with an empty profile list.
        /// </summary>
        public Guid[] Nodes { get; set; } = [];

        public ClaimsPrincipal CurrentUser { get; } = new(new ClaimsIdentity([new Claim(ClaimTypes.Name, "bob")], "Test"));

        public string? CurrentUserId => CurrentUser.Identity?.Name;

        /// <summary>
        /// Every permission check and the admin check answer false, so only Nodes decides what is
        /// visible.
        /// </summary>
        public Task<bool> IsGrantedAsync(ApplicationPermission permission) => Task.FromResult(false);

        public Task<bool> IsGrantedAsync(ProfilePermission permission, SecurableHierarchyNode node) => Task.FromResult(false);

        public Task<bool> HasProfilePermission(ProfilePermission profilePermission) => Task.FromResult(false);

        public Task<bool> IsCurrentUserAdmin() => Task.FromResult(false);

        public Task<UserAuthorizationInfo> GetUserAuthorizationInfoAsync(ClaimsPrincipal? user)
        {
            // Builds the info on each call from the current Nodes.
            return Task.FromResult(UserAuthorizationInfo.Create(user, [], Nodes.Select(id => new HierarchyNodeProfileDefinitions(id, [])).ToArray()));
        }

        public ProfilePermission[] GetUserEntityProfiles(SecurableHierarchyNode node, UserAuthorizationInfo userAuthorizationInfo) => [];
    }
}
