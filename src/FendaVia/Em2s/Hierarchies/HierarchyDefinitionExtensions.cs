using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Hierarchies;

public static class HierarchyDefinitionExtensions
{
    /// <summary>
    /// The view embedded in the definition, taken from the services or created with them; null
    /// without a definition or when the definition embeds no view.
    /// </summary>
    public static IHierarchyView? GetEmbeddedHierarchyView(this HierarchyDefinition? definition, IServiceProvider serviceProvider)
    {
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

        return definition?.EmbeddedHierarchyViewType is { } viewType
            ? (IHierarchyView)ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, viewType)
            : null;
    }
}
