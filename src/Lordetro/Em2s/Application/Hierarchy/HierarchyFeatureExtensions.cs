using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Hierarchy;

public static class HierarchyFeatureExtensions
{
    /// <summary>
    /// Registers hierarchy builders, and the hierarchy service that runs them.
    /// </summary>
    public static void Hierarchy(this RuntimeFeatures features, Action<HierarchyOptions> configure)
    {
        ValidationHelper.IsNotNull(configure, nameof(configure));

        features.Services.TryAddSingleton<IHierarchyService, HierarchyService>();

        configure(new HierarchyOptions(features.Services));
    }

    /// <summary>
    /// Registers the view type under the name the view factory chooses it by.
    /// </summary>
    public static RuntimeInitializationContext RegisterNamedHierarchyView<TView>(this RuntimeInitializationContext context, string name) where TView : class, IHierarchyView
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        context.Services.AddTransient<TView>();
        context.Services.AddSingleton(new NamedHierarchyViewRegistration(name, typeof(TView)));

        return context;
    }
}
