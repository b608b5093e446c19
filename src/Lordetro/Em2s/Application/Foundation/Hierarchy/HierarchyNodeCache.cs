/*
 * Keeps built hierarchy node views in memory: the root node per hierarchy, and indexed nodes by
 * id, separated per hierarchy name and current runtime version. Both dictionaries use the key
 * built by GetCacheEntryName. After the version changes, lookups miss, and providers rebuild the
 * nodes and store them under the new key.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime.VersionScope;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class HierarchyNodeCache {
	private readonly IDictionary<string, HierarchyNodeView> cachedRootNodes;
	private readonly IDictionary<string, IDictionary<Guid, HierarchyNodeView>> hierarchyNodeViewsById;
	// The current version is read on each access: a singleton cache holding an application
	// context would keep the version it was created on.
	private readonly IRuntimeCurrentVersionManager currentVersionManager;


	public HierarchyNodeCache(IRuntimeCurrentVersionManager currentVersionManager) {
		this.currentVersionManager = currentVersionManager;
		this.cachedRootNodes = new System.Collections.Concurrent.ConcurrentDictionary<string, HierarchyNodeView>();
		this.hierarchyNodeViewsById = new System.Collections.Concurrent.ConcurrentDictionary<string, IDictionary<Guid, HierarchyNodeView>>();
	}

	public void AddOrUpdateHierarchyNodeViewToCache(HierarchyDefinition definition, HierarchyNodeView node) {
		var cache = GetHierarchyNodeViewCache(definition);
		cache[node.Id] = node;
	}

	public void AddOrUpdateRootNode(HierarchyDefinition definition, HierarchyNodeView node) {
		string entryName = GetCacheEntryName(definition);
		cachedRootNodes[entryName] = node;
	}

	public HierarchyNodeView? GetHierarchyNodeViewById(HierarchyDefinition definition, Guid id) {
		var hierarchyNodesCache = GetHierarchyNodeViewCache(definition);
		if(!hierarchyNodesCache.TryGetValue(id, out var nodeView)) {
			return null;
		}

		return nodeView;
	}

	/// <summary>
	/// Returns true only when an entry exists under the current key and holds a non-null node;
	/// otherwise value stays default.
	/// </summary>
	public bool TryGetRootNode(HierarchyDefinition definition, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out HierarchyNodeView value) {
		string entryName = GetCacheEntryName(definition);
		value = default;
		if(cachedRootNodes.TryGetValue(entryName, out var nodeView)) {
			if(nodeView is not null) {
				value = nodeView;
				return value is not null;
			}
		}

		return false;
	}

	private string GetCacheEntryName(HierarchyDefinition definition) {
		// Example: a definition named Navigation at version 3 gives the key Navigation_v3. The
		// version is read on every call, so keys from earlier versions are simply no longer looked
		// up.
		return $"{definition.Name}_v{currentVersionManager.GetCurrentVersion()}";
	}

	private IDictionary<Guid, HierarchyNodeView> GetHierarchyNodeViewCache(HierarchyDefinition definition) {
		string entryName = GetCacheEntryName(definition);
		// The per-hierarchy id dictionary is created on first read or write, so a lookup in a
		// hierarchy that has no entries returns null instead of failing.
		if(!hierarchyNodeViewsById.ContainsKey(entryName)) {
			hierarchyNodeViewsById[entryName] = new System.Collections.Concurrent.ConcurrentDictionary<Guid, HierarchyNodeView>();
		}

		return hierarchyNodeViewsById[entryName];
	}
}
