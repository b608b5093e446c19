/*
 * Picks the hierarchy view for a request. It uses a named view registration when the options carry
 * a name that matches one. Otherwise it uses the view embedded in the hierarchy definition, and
 * failing that, the injected default view.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class HierarchyViewFactory : IHierarchyViewFactory {
	private readonly IServiceProvider serviceProvider;
	private readonly IHierarchyView defaultHierarchyView;
	private readonly IEnumerable<NamedHierarchyViewRegistration> namedHierarchies;
	private readonly ILogger<IHierarchyViewFactory> logger;


	public HierarchyViewFactory(
		IServiceProvider serviceProvider,
		IHierarchyView defaultHierarchyView,
		IEnumerable<NamedHierarchyViewRegistration> namedHierarchies,
		ILogger<IHierarchyViewFactory> logger)
	{
		this.serviceProvider = serviceProvider;
		this.defaultHierarchyView = defaultHierarchyView;
		this.namedHierarchies = namedHierarchies;
		this.logger = logger;
	}


	public IHierarchyView Create(HierarchyViewCreateOptions options) {
		FendaVia.Em2s.ValidationHelper.IsNotNull(options);
		IHierarchyView? hierarchyView = null;
		// An empty or null name skips the named lookup. A failed lookup leaves hierarchyView null,
		// so the fallback below runs.
		if (!string.IsNullOrEmpty(options.Name)) {
			TryGetNameView(options, out hierarchyView);
		}


		return hierarchyView ?? GetDefaultView(options);
	}


	private bool TryGetNameView(HierarchyViewCreateOptions options, out IHierarchyView? hierarchyView) {
		NamedHierarchyViewRegistration? namedView = namedHierarchies
			.SingleOrDefault(h => h.Name.Equals(options.Name, StringComparison.InvariantCultureIgnoreCase));
		if(namedView is null) {
			if(logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("The requested hierarchy view {HierarchyViewName} (definition: {HierarchyDefinition}) could not be found",
					options.Name,
					options.HierarchyDefinition?.Name);
			}
			hierarchyView = null;
			return false;
		}

		// GetRequiredService throws when the registered type is not in the container. A service
		// that is not an IHierarchyView becomes null through the cast, and Create then falls back.
		hierarchyView = serviceProvider.GetRequiredService(namedView.HierarchyViewType) as IHierarchyView;
		return hierarchyView != null;
	}

	private IHierarchyView GetDefaultView(HierarchyViewCreateOptions options) {
		return options.HierarchyDefinition
			.GetEmbeddedHierarchyView(serviceProvider) ?? defaultHierarchyView;
	}
}
