/*
 * Wraps another hierarchy service. Definitions and builder registration pass straight through to
 * it. Node requests are instead answered by a content provider chosen per call from the hierarchy
 * definition, so node data comes from the providers' cache and queries, not from the wrapped
 * service.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class StatelessHierarchyService : IHierarchyService {
	private readonly IHierarchyService hierarchyServiceImplementation;
	private readonly HierarchyContentProviderFactory hierarchyContentProviderFactory;


	public StatelessHierarchyService(
		IHierarchyService hierarchyServiceImplementation,
		HierarchyContentProviderFactory hierarchyContentProviderFactory)
	{
		this.hierarchyServiceImplementation = hierarchyServiceImplementation;
		this.hierarchyContentProviderFactory = hierarchyContentProviderFactory;
	}

	public HierarchyDefinition GetDefinition(string name) {
		return hierarchyServiceImplementation.GetDefinition(name);
	}

	// The providers filter with the view they are given, so no view is a view showing everything.
	public HierarchyNodeView GetNode(HierarchyDefinition definition, Guid id, IHierarchyView? view = null) {
		// A new provider is created on each call, and anything reused between calls comes from the
		// node cache it is given.
		return hierarchyContentProviderFactory.GetProvider(definition).GetNode(id, view ?? WholeHierarchyView.Instance);
	}

	public HierarchyNodeView GetRootNode(HierarchyDefinition definition, IHierarchyView? view = null) {
		return hierarchyContentProviderFactory.GetProvider(definition).GetRootNode(view ?? WholeHierarchyView.Instance);
	}

	public void Register(string name, IHierarchyBuilder builder) {
		hierarchyServiceImplementation.Register(name, builder);
	}

	public HierarchyPath GetEntityPath(HierarchyDefinition definition, Guid entityId, IHierarchyView? view = null) {
		return new HierarchyPath(new[] { new HierarchyNodeView(new HierarchyNode(LocalizableString.Empty)) });
	}

	private sealed class WholeHierarchyView : IHierarchyView {
		/// <summary>
		/// Filter returns the node unchanged, so one shared instance serves every call.
		/// </summary>
		public static readonly WholeHierarchyView Instance = new();

		public HierarchyNodeView Filter(HierarchyNodeView root) => root;
	}
}
