/*
 * Builds the user-management hierarchy with the navigation builder's logic under the
 * user-management hierarchy name, and through IHierarchyViewWithDefaultView pairs it with
 * UserManagementFilteredHierarchyView as its default view.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime.Configuration;
using System;
using Lordetro.Em2s.Application.Hierarchy;

internal class UserManagementHierarchyBuilder
    : NavigationHierarchyBuilder,
      IHierarchyViewWithDefaultView<UserManagementFilteredHierarchyView>
{
    public UserManagementHierarchyBuilder(IEntityStore entityStore, IOptions<Em2sRuntimeConfiguration> runtimeConfiguration, IServiceProvider serviceProvider)
    : base(entityStore, runtimeConfiguration, serviceProvider)
    {
    }

    public override string Name => DefaultHierarchyDefinitions.UserManagementHierarchy;
}
