using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

internal static class HierarchyNodeViewProfileExtensions
{
    /// <summary>
    /// The profiles held on the node and on its ancestors, each once.
    /// </summary>
    internal static ProfileDefinition[] GetAggregatedPermissionsFromAncestors(this HierarchyNodeView node, IReadOnlyDictionary<Guid, ProfileDefinition[]> profilesByNodeId)
    {
        return node.GetAncestors().Nodes
            .SelectMany(ancestor => profilesByNodeId.GetValueOrDefault(ancestor.Id) ?? [])
            .DistinctBy(profile => profile.Id)
            .ToArray();
    }
}
