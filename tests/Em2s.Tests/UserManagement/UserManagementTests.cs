/*
 * Starts the program's host over a small hierarchy, a site North with equipment Pump and Fan, and
 * checks user, profile and rights management through its services. StartAsync, SignIn and
 * AddUserAsync come through the static import of the authorization tests. Each call then acts as
 * whoever was signed in last. One test follows users through their whole life cycle and then reads
 * the audit log. Another manages custom profiles beside the built-in ones, and the last checks
 * what a manager on one node may see and change.
 */
using Em2s.Tests.Hierarchy;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.UserManagement;
using Lordetro.Em2s.Application.UserManagement;
using Lordetro.Em2s.Identity;
using Lordetro.Em2s.Identity.HttpClients;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Authorization.AuthorizationTests;

namespace Em2s.Tests.UserManagement;

/// <summary>
/// Users and their rights managed through the program's host, on the identity stand-in, by the
/// administrator "admin" from the settings unless said otherwise.
/// </summary>
[Collection("Database")]
public class UserManagementTests
{
    /// <summary>
    /// Names are taken from the default definitions with nameof, so they follow any rename of those
    /// members.
    /// </summary>
    private const string Operator = nameof(DefaultProfileDefinitions.Operator);
    private const string Configurator = nameof(DefaultRoleDefinitions.Configurator);

    private readonly HierarchyTests.Site site = new() { Name = "North" };
    private readonly HierarchyTests.Equipment pump;
    private readonly HierarchyTests.Equipment fan;

    public UserManagementTests()
    {
        // Both pieces of equipment sit under the site, and the last test's view and manage rights
        // depend on this parent link.
        pump = new() { Name = "Pump", Parent = site };
        fan = new() { Name = "Fan", Parent = site };
    }

    [Fact]
    public async Task UsersAreAddedReadUpdatedAndDeletedWithTheirRightsAndEachChangeIsAudited()
    {
        await using var app = await StartAsync([site, pump, fan]);
        var users = app.Services.GetRequiredService<IUserManagementService>();
        var identity = app.Services.GetRequiredService<IdentityUserStore>();
        var information = app.Services.GetRequiredService<IUserInformationService>();
        // admin must be signed in before users are added, and admin is also the current user for
        // the checks that follow.
        SignIn(app, "admin");
        await AddUserAsync(app, "alice", [Configurator], new HierarchyNodeProfileAssociation(pump.Id, [Operator]));
        await AddUserAsync(app, "bob", [], new HierarchyNodeProfileAssociation(fan.Id, [Operator]));

        var alice = (await users.GetUserAsync("alice"))!;
        // The profile's node display name is the equipment's name, Pump, taken from the hierarchy.
        Assert.Equal(("ALICE", true, "Pump"), (alice.FirstName, alice.IsRegisteredInCurrentApplication, alice.Profiles.Single().NodeDisplayName));
        Assert.Equal([Configurator], alice.Roles);
        Assert.Equal(new UserInformation("ALICE", ""), await information.GetInformationAsync("alice"));
        alice.LastName = "Smith";
        // After the update the profiles are empty and the last name is Smith. The user information
        // still reports ALICE with an empty second value.
        alice.Profiles = [];
        await users.UpdateAsync(alice);
        Assert.Equal(("Smith", 0), ((await users.GetUserAsync("alice"))!.LastName, (await users.GetUserAsync("alice"))!.Profiles.Length));
        Assert.Equal(new UserInformation("ALICE", ""), await information.GetInformationAsync("alice"));
        // An unknown user name comes back as itself with an empty second value instead of failing.
        Assert.Equal(new UserInformation("nobody", ""), await information.GetInformationAsync("nobody"));
        Assert.Equal(["admin", "alice", "bob"], (await users.GetUsersAsync()).Select(user => user.UserName).Order());
        // admin is marked current because admin is the signed-in user.
        Assert.True((await users.GetUsersAsync()).Single(user => user.UserName == "admin").IsCurrent);

        await users.DeleteAsync("bob");
        Assert.DoesNotContain("bob", (await users.GetUsersAsync()).Select(user => user.UserName));
        // A deleted user name can be added again, and the new account signs in at once.
        await AddUserAsync(app, "bob", []);
        Assert.NotNull(identity.SignIn("bob", "bob-pw"));
        // Updating a user who does not exist fails with status 404.
        Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => users.UpdateAsync(new() { UserName = "nobody" }))).StatusCode);
        SignIn(app, "alice");
        // A wrong current password fails with status 400 and leaves alice's password unchanged, so
        // the next change succeeds.
        Assert.Equal(400, (await Assert.ThrowsAsync<ApiException>(() => users.ChangePasswordAsync("wrong", "new-pw"))).StatusCode);
        await users.ChangePasswordAsync("alice-pw", "new-pw");
        Assert.NotNull(identity.SignIn("alice", "new-pw"));

        var logs = await app.Services.GetRequiredService<IAuditLogService>().GetLogsAsync(new AuditLogQuery());
        // Entries come newest first: the password change, the re-added bob, the deletion, alice's
        // update, then the two first additions.
        Assert.Equal(["UserPasswordChanged", "UserAdded", "UserDeleted", "UserUpdated", "UserAdded", "UserAdded"], logs.Select(log => log.ActionKey));
        // The newest entry records alice because she was signed in when she changed the password.
        Assert.Equal(("alice", "Users", "Password changed"), (logs.First().User, logs.First().Category, logs.First().Action));
    }

    [Fact]
    public async Task CustomProfilesAreCreatedUpdatedAndDeletedBesideTheBuiltInOnes()
    {
        await using var app = await StartAsync([site]);
        var profiles = app.Services.GetRequiredService<IProfileManagementService>();

        var created = await profiles.CreateAsync(new() { DisplayName = "Readers", Permissions = ["TimeSeriesManualDataEntry"] });
        // A display name that matches the built-in Operator in a different case is refused with an
        // ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => profiles.CreateAsync(new() { DisplayName = "operator" }));
        var updated = await profiles.UpdateAsync(new() { Id = created.Id, DisplayName = "Pump readers", Permissions = ["ManageUser"] });

        // The permission list is the same four entries whatever the profiles hold.
        Assert.Equal(["ManageEntityComment", "ManageUser", "TimeSeriesManualDataEntry", "ViewEntityComment"], (await profiles.GetPermissionsAsync()).Select(permission => permission.Id).Order());
        Assert.Equal(["Manager", "Operator", "Pump readers"], (await profiles.GetAllAsync()).Select(profile => profile.DisplayName).Order());
        Assert.Equal((created.Id, true, "ManageUser"), (updated!.Id, updated.UserDefined, string.Join(",", updated.Permissions)));
        // The first delete succeeds and the second finds nothing, leaving only the two built-in
        // profiles.
        Assert.True(await profiles.DeleteAsync(created.Id));
        Assert.False(await profiles.DeleteAsync(created.Id));
        Assert.Equal(2, (await profiles.GetAllAsync()).Count);
    }

    [Fact]
    public async Task AManagerManagesTheUsersUnderTheirNodesButNotThemselvesNorAdministrators()
    {
        await using var app = await StartAsync([site, pump, fan]);
        var users = app.Services.GetRequiredService<IUserManagementService>();
        SignIn(app, "admin");
        var admin = (await users.GetUserAsync("admin"))!;
        // carol holds Manager and Operator on the pump, while dave and frank are operators there
        // and erin is an operator on the fan.
        var carol = await AddUserAsync(app, "carol", [Configurator], new HierarchyNodeProfileAssociation(pump.Id, [nameof(DefaultProfileDefinitions.Manager), Operator]));
        var dave = await AddUserAsync(app, "dave", [Configurator], new HierarchyNodeProfileAssociation(pump.Id, [Operator]));
        var erin = await AddUserAsync(app, "erin", [], new HierarchyNodeProfileAssociation(fan.Id, [Operator]));
        var frank = await AddUserAsync(app, "frank", [], new HierarchyNodeProfileAssociation(pump.Id, [Operator]));
        // Even signed in as admin, the admin account itself cannot be managed, while a plain
        // operator can.
        Assert.False(await users.CanBeManagedByCurrentUser(admin));
        Assert.True(await users.CanBeManagedByCurrentUser(erin));

        SignIn(app, "carol");
        var manageable = app.Services.GetRequiredService<ICurrentUserManageablePermissions>();
        // For carol, the pump can be managed and viewed, the site above it can only be viewed, and
        // the fan can be neither managed nor viewed.
        var onPump = await manageable.CanManage(new HierarchyNodeProfileDefinitions(pump.Id, []));
        var onSite = await manageable.CanManage(new HierarchyNodeProfileDefinitions(site.Id, []));
        var onFan = await manageable.CanManage(new HierarchyNodeProfileDefinitions(fan.Id, []));

        Assert.Equal((true, true, "Manager,Operator"), (onPump.CanManage, onPump.CanView, string.Join(",", onPump.ManageableProfiles.Select(profile => profile.Name).Order())));
        Assert.Equal((false, true), (onSite.CanManage, onSite.CanView));
        Assert.Equal((false, false), (onFan.CanManage, onFan.CanView));
        // The results follow the array order dave, frank, erin, carol, admin: only the two users
        // under the pump are manageable, not erin on the fan, carol herself or the administrator.
        var managed = await Task.WhenAll(new[] { dave, frank, erin, carol, admin }.Select(users.CanBeManagedByCurrentUser));
        Assert.Equal([true, true, false, false, false], managed);
        var listed = await users.GetUsersAsync();
        // erin is not listed because carol cannot view the fan, while admin is listed.
        Assert.Equal(["admin", "carol", "dave", "frank"], listed.Select(user => user.UserName).Order());
        // Sorted by name, only admin is shown with detail access denied.
        Assert.Equal([true, false, false, false], listed.OrderBy(user => user.UserName).Select(user => user.DenyDetailAccess));
        Assert.Equal(["Manager", "Operator"], listed.Single(user => user.UserName == "dave").Profiles.Single().ManageableProfiles.Order());
        // Of the roles, carol may hand out only Configurator.
        Assert.Equal([Configurator], (await users.GetUserManagementSettings()).ManageableRolesIds);
    }
}
