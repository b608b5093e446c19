using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Entities.Templating
{
    /// <summary>
    /// What templates read around a node of the workspace hierarchy.
    /// </summary>
    public interface IHierarchyTemplatingQueryService
    {
        /// <summary>
        /// The data source of the series under the node held by the property path, or else tagged,
        /// with the identifier; null when there is none.
        /// </summary>
        Task<ScalarDataSource?> GetScalarDataSourceAsync(EntityHierarchyNode entityNode, string identifier);

        /// <summary>
        /// The child entities of the type named, with the tag, or without it for "!tag".
        /// </summary>
        Task<IReadOnlyCollection<EntityHierarchyNode>> GetChildrenAsync(EntityHierarchyNode entityNode, string entityTypeName, string? discriminator = null);

        Task<IReadOnlyCollection<EntityHierarchyNode>> GetDescendantsAsync(EntityHierarchyNode entityNode, string entityTypeName, string? discriminator = null);
    }
}
