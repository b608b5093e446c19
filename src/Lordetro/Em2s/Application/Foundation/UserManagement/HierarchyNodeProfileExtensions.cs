/*
 * Extension methods that fill in per-node details on arrays of node/profile associations: the
 * display name from the navigation hierarchy, and the profile names the caller may manage at each
 * node. WithDisplayName and WithManageableProfiles replace each slot of the array they receive
 * with a new association copy and return that same array, so anyone holding the array sees the
 * change. ToHierarchyNodeProfileAssociation builds a new array instead. Both hierarchy-based
 * methods resolve the root node once per call and then search it once for each node id.
 */
using System;
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Foundation.UserManagement
{
	internal static class HierarchyNodeProfileExtensions
	{
		internal static HierarchyNodeProfileAssociation[] WithDisplayName(this HierarchyNodeProfileAssociation[] hierarchyNodeProfileAssociations, IHierarchyService hierarchyService)
		{
			// A null or empty input yields a new empty array rather than null, and the hierarchy
			// service is not called.
			if (hierarchyNodeProfileAssociations is not { Length: >0 })
				return Array.Empty<HierarchyNodeProfileAssociation>();

			var hierarchyDefinition = hierarchyService.GetDefinition(DefaultHierarchyDefinitions.NavigationHierarchy);
			var rootNode = hierarchyService.GetRootNode(hierarchyDefinition);
			for(int i = 0; i < hierarchyNodeProfileAssociations.Length; ++i)
			{
				var association = hierarchyNodeProfileAssociations[i];
				// When Find returns null, the display name becomes null instead of the call
				// failing.
				var nodeView = rootNode.Find(association.NodeId);
				// The copy keeps everything from the existing association and changes only the
				// display name.
				hierarchyNodeProfileAssociations[i] = new HierarchyNodeProfileAssociation(association)
				{
					NodeDisplayName = nodeView?.Name,
				};
			}

			return hierarchyNodeProfileAssociations;
		}

		internal static HierarchyNodeProfileAssociation[] ToHierarchyNodeProfileAssociation(this HierarchyNodeProfileDefinitions[] hierarchyNodeProfileDefinitions, IHierarchyService hierarchyService)
		{
			if (hierarchyNodeProfileDefinitions is not { Length: >0 })
				return Array.Empty<HierarchyNodeProfileAssociation>();

			var hierarchyDefinition = hierarchyService.GetDefinition(DefaultHierarchyDefinitions.NavigationHierarchy);
			var rootNode = hierarchyService.GetRootNode(hierarchyDefinition);
			return hierarchyNodeProfileDefinitions.Select(association =>
			{
				var nodeView = rootNode.Find(association.NodeId);
				// A null Profiles list produces a null name array, not an empty one.
				return new HierarchyNodeProfileAssociation(association.NodeId, association.Profiles?.Select(n => n.Name).ToArray()) { NodeDisplayName = nodeView?.Name };
			}).ToArray();
		}

		internal static HierarchyNodeProfileAssociation[] WithManageableProfiles(this HierarchyNodeProfileAssociation[] nodeProfilesAssociations, CanManageResult canManageResult)
		{
			// Unlike the two methods above, null input is passed to ValidationHelper instead of
			// being mapped to an empty array.
			ValidationHelper.IsNotNull(nodeProfilesAssociations, nameof(nodeProfilesAssociations));
			ValidationHelper.IsNotNull(canManageResult, nameof(canManageResult));
			for(int i = 0; i < nodeProfilesAssociations.Length; ++i)
			{
				var association = nodeProfilesAssociations[i];
				nodeProfilesAssociations[i] = new HierarchyNodeProfileAssociation(association)
				{
					ManageableProfiles = canManageResult.GetManageableProfiles(association.NodeId).Select(pd => pd.Name).ToArray(),
				};
			}

			return nodeProfilesAssociations;
		}

	}
}
