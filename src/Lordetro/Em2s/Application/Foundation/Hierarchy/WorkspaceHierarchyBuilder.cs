/*
 * Builds the workspace hierarchy from the full entity descriptors supplied by
 * EntityHierarchyItemDescriptorBuilder, turning each into a WorkspaceEntityHierarchyNode whose
 * nested descriptors become children, recursively. A scalar time series node also gets leaf
 * children for its threshold and target series. A node from a referenced time-series property gets
 * an id derived from the referencing entity and the property path. One top-level descriptor yields
 * its own tree, while several go under a default root. The scalar data sources of each top-level
 * tree are customized through the service provider.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Em2s.Runtime.Configuration;

internal class WorkspaceHierarchyBuilder : INamedHierarchyBuilder
{
    private readonly EntityHierarchyItemDescriptorBuilder entityHierarchyItemDescriptorBuilder;
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// Read once from the execution options at construction, then passed to the descriptor builder
    /// on every Build.
    /// </summary>
    private readonly bool bypassEntityMembersDiscovery;

    public WorkspaceHierarchyBuilder(EntityHierarchyItemDescriptorBuilder entityHierarchyItemDescriptorBuilder, IServiceProvider serviceProvider, Em2sRuntimeConfiguration em2sRuntimeConfiguration)
    {
        this.entityHierarchyItemDescriptorBuilder = entityHierarchyItemDescriptorBuilder;
        this.serviceProvider = serviceProvider;
        bypassEntityMembersDiscovery = em2sRuntimeConfiguration.ExecutionOptions.BypassEntityMembersDiscoveryInWorkspaceHierarchy;
    }
    
    public virtual string Name => DefaultHierarchyDefinitions.WorkspaceHierarchy;

    public HierarchyNode Build(IHierarchyBuilderContext context)
    {
        var hierarchyItemDescriptors = entityHierarchyItemDescriptorBuilder.BuildFullEntityDescriptors(bypassEntityMembersDiscovery);

        return BuildFullHierarchy(hierarchyItemDescriptors);
    }

    /// <summary>
    /// Recurses: a base descriptor becomes a node without nested entities, while an
    /// EntityHierarchyItemDescriptor also turns every nested descriptor into a child subtree, kept
    /// in order.
    /// </summary>
    private static HierarchyNode CreateEntityHierarchyNode(EntityHierarchyItemDescriptorBase hierarchyItemDescriptor)
    {
        var parent = BuildHierarchyNode(hierarchyItemDescriptor);

        if (hierarchyItemDescriptor is not EntityHierarchyItemDescriptor entityHierarchyItemDescriptor)
        {
            return parent;
        }
        foreach (var nestedEntityDescriptor in entityHierarchyItemDescriptor.NestedEntitiesDescriptor)
        {
            var child = CreateEntityHierarchyNode(nestedEntityDescriptor);

            // Only reference-based time series children are marked with SetIdentifierInDataSource;
            // embedded ones are left as built.
            if (nestedEntityDescriptor is ReferenceTimeSeriesPropertyBasedHierarchyItemDescriptor)
            {
                child.SetIdentifierInDataSource();
            }

            parent.AppendChild(child);
        }

        return parent;
    }

    /// <summary>
    /// Picks the node shape from the entity and descriptor types. A non-time-series entity gets no
    /// series children and no data source. A scalar time series gets its threshold and target
    /// children plus a ScalarTimeSeriesDataSource. A reference-based descriptor also gets the
    /// series name as label and a derived id. Both property-based kinds carry the property display
    /// name and path.
    /// </summary>
    private static HierarchyNode BuildHierarchyNode(EntityHierarchyItemDescriptorBase hierarchyItemDescriptor)
    {
        if (hierarchyItemDescriptor.Entity is not ScalarTimeSeries scalarTimeSeriesInstance)
        {
            return new WorkspaceEntityHierarchyNode(hierarchyItemDescriptor.Entity, null, null);
        }

        var childrenScalarTimeSeries = GetChildrenScalarTimeSeries(scalarTimeSeriesInstance);

        if (hierarchyItemDescriptor is ReferenceTimeSeriesPropertyBasedHierarchyItemDescriptor referenceEntityHierarchyItemDescriptor)
        {
            return new WorkspaceEntityHierarchyNode(scalarTimeSeriesInstance, childrenScalarTimeSeries, new ScalarTimeSeriesDataSource(scalarTimeSeriesInstance), LocalizableString.FromString(scalarTimeSeriesInstance.Name), GenerateHierarchyNodeId(referenceEntityHierarchyItemDescriptor))
            {
                EntityPropertyDisplayName = referenceEntityHierarchyItemDescriptor.EntityPropertyDisplayName,
                EntityPropertyPath = referenceEntityHierarchyItemDescriptor.EntityPropertyPath
            };
        }
        if (hierarchyItemDescriptor is EmbeddedTimeSeriesPropertyBasedHierarchyItemDescriptor embeddedEntityHierarchyItemDescriptor)
        {
            return new WorkspaceEntityHierarchyNode(scalarTimeSeriesInstance, childrenScalarTimeSeries, new ScalarTimeSeriesDataSource(scalarTimeSeriesInstance), null)
            {
                EntityPropertyDisplayName = embeddedEntityHierarchyItemDescriptor.EntityPropertyDisplayName,
                EntityPropertyPath = embeddedEntityHierarchyItemDescriptor.EntityPropertyPath
            };
        }

        return new WorkspaceEntityHierarchyNode(hierarchyItemDescriptor.Entity, childrenScalarTimeSeries, new ScalarTimeSeriesDataSource(scalarTimeSeriesInstance), null);
    }

    /// <summary>
    /// Always yields five entries in fixed order, with null for any unset reference, so callers
    /// must skip the nulls.
    /// </summary>
    private static IEnumerable<ScalarTimeSeries> RetrieveAdditionalTimeSeries(ScalarTimeSeries timeSeries)
    {
        yield return timeSeries.CriticalUpperThresholdReference?.Instance;
        yield return timeSeries.WarningUpperThresholdReference?.Instance;
        yield return timeSeries.CriticalLowerThresholdReference?.Instance;
        yield return timeSeries.WarningLowerThresholdReference?.Instance;
        yield return timeSeries.TargetReference?.Instance;
    }

    /// <summary>
    /// Example: a series with only a critical upper threshold and a target set yields two leaf
    /// nodes, in that order.
    /// </summary>
    private static IReadOnlyList<HierarchyNode> GetChildrenScalarTimeSeries(ScalarTimeSeries parentScalarTimeSeries)
    {
        var childrenScalarTimeSeries = new List<HierarchyNode>();

        foreach (var childTimeSeries in RetrieveAdditionalTimeSeries(parentScalarTimeSeries))
        {
            if (childTimeSeries is not null)
            {
                childrenScalarTimeSeries.Add(GetChildScalarTimeSeries(childTimeSeries));
            }
        }

        return childrenScalarTimeSeries.AsReadOnly();
    }

    private static HierarchyNode GetChildScalarTimeSeries(ScalarTimeSeries scalarTimeSeriesInstance)
    {
        return new WorkspaceEntityHierarchyNode(scalarTimeSeriesInstance, new ScalarTimeSeriesDataSource(scalarTimeSeriesInstance), null);
    }

    /// <summary>
    /// MD5 of "identifier-path" gives 16 bytes, exactly a Guid. The same entity and property path
    /// therefore always get the same id, while one series reached through two properties gets two
    /// different ids.
    /// </summary>
    private static Guid GenerateHierarchyNodeId(TimeSeriesPropertyBasedHierarchyItemDescriptorBase referenceEntityHierarchyItemDescriptor)
    {
        var hashBytes = MD5.HashData(Encoding.UTF8.GetBytes($"{referenceEntityHierarchyItemDescriptor.ReferencingEntityIdentifier}-{referenceEntityHierarchyItemDescriptor.EntityPropertyPath}"));

        return new Guid(hashBytes);
    }

    private HierarchyNode BuildFullHierarchy(IReadOnlyCollection<EntityHierarchyItemDescriptor> hierarchyItemDescriptors)
    {
        // One descriptor becomes the root itself. Any other count, zero included, goes through
        // GetAllRootHierarchyNodes and is placed under a default root.
        if (hierarchyItemDescriptors.Count == 1)
        {
            var rootNode = CreateEntityHierarchyNode(hierarchyItemDescriptors.Single());

            return rootNode.CustomizeScalarDataSources(serviceProvider);
        }

        var allRootNodes = GetAllRootHierarchyNodes(hierarchyItemDescriptors);
        return allRootNodes.CreateDefaultRootNode();
    }

    private List<HierarchyNode> GetAllRootHierarchyNodes(IReadOnlyCollection<EntityHierarchyItemDescriptor> hierarchyItemDescriptors)
    {
        var rootNodes = new List<HierarchyNode>();
        foreach (var nestedEntityDescriptor in hierarchyItemDescriptors)
        {
            var rootNode = CreateEntityHierarchyNode(nestedEntityDescriptor);

            // The node returned by CustomizeScalarDataSources is the one kept, not the one passed
            // in.
            rootNode = rootNode.CustomizeScalarDataSources(serviceProvider);

            rootNodes.Add(rootNode);
        }

        return rootNodes;
    }
}
