/*
 * Registers hierarchy services either on a plain service collection or through the runtime
 * initialization context. Each method returns the object it was given, so calls can be chained.
 * `AddHierarchyFiltering` wires the user-filtered view and the view factory as transients.
 * `RegisterDefaultHierarchyBuilders` adds the entity descriptor builder, a singleton members
 * cache, one named view and three named hierarchy builders.
 */
namespace Lordetro.Em2s.Application.Foundation;

using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.Foundation.Hierarchy;
using System;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;

internal static class HierarchySetupExtensions
{
    public static IServiceCollection AddScalarTimeSeriesDataSourceProvider(this IServiceCollection services, Func<ScalarTimeSeries, ScalarDataSource> provider)
    {
        ValidationHelper.IsNotNull(provider, nameof(provider));

        // The factory ignores the service provider and hands back the same delegate instance on
        // every resolution.
        services.AddTransient(_ => provider);
        return services;
    }

    public static IServiceCollection AddHierarchyFiltering(this IServiceCollection services)
    {
        services.AddTransient<IHierarchyView, UserFilteredHierarchyView>();
        // The concrete type is registered as well as the interface, so it can be resolved either
        // way; each resolution creates a new instance.
        services.AddTransient<UserFilteredHierarchyView>();
        services.AddTransient<IHierarchyViewFactory, HierarchyViewFactory>();

        return services;
    }

    public static RuntimeInitializationContext RegisterDefaultHierarchyBuilders(this RuntimeInitializationContext context)
    {
        context.Services.AddTransient<EntityHierarchyItemDescriptorBuilder>();
        // A singleton, so one cache is shared for the container's lifetime.
        context.Services.AddSingleton<DataContractMembersCacheService>();

        // The string is the name under which this view is registered.
        context.RegisterNamedHierarchyView<WorkspaceManualDataFilterHierarchyView>("em2s.WorkspaceManualDataFilter");

        context.Features.Hierarchy(options =>
        {
            options.RegisterNamedHierarchyBuilder<WorkspaceHierarchyBuilder>();
            options.RegisterNamedHierarchyBuilder<NavigationHierarchyBuilder>();
            options.RegisterNamedHierarchyBuilder<UserManagementHierarchyBuilder>();
        });

        return context;
    }
}
