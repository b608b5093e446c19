/*
 * Maps a hierarchy definition to a newly created content provider by comparing its name with the
 * two default platform hierarchy names. ActivatorUtilities resolves the remaining constructor
 * arguments from the container, while the definition is passed in directly.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class HierarchyContentProviderFactory {
	private readonly IServiceProvider serviceProvider;


	public HierarchyContentProviderFactory(IServiceProvider serviceProvider) {
		this.serviceProvider = serviceProvider;
	}


	public HierarchyContentProviderBase GetProvider(HierarchyDefinition definition) {
		if(definition.Name == DefaultHierarchyDefinitions.NavigationHierarchy) {
			return ActivatorUtilities.CreateInstance<NavigationHierarchyContentProvider>(serviceProvider, definition);
		}
		else if(definition.Name == DefaultHierarchyDefinitions.WorkspaceHierarchy) {
			return ActivatorUtilities.CreateInstance<WorkspaceHierarchyContentProvider>(serviceProvider, definition);
		}

		// Any other name, including custom hierarchies, is rejected with NotSupportedException.
		throw new NotSupportedException("The hierarchy in stateless mode supports only the default platform hierarchies. The " + definition.Name + " hierarchy cannot be treated");
	}
}
