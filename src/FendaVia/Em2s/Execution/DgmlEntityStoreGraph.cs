/*
 * Builds an XML graph for diagnosis with one node per entity, keyed by identifier, and one link
 * from each source series to each series the store's dependency graph computes from it.
 * AddComputationContext then tags nodes with their position in a computation's order, and Save
 * writes the nodes and links under a DirectedGraph root. Nodes are kept in a dictionary, so an
 * entity reached twice, once as an entity and once as a source, yields a single node.
 */
using System.Xml.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// The entities of a store and the links between its time series, as a DGML document (the
/// directed-graph format Visual Studio opens), for diagnosis.
/// </summary>
internal sealed class DgmlEntityStoreGraph
{
    private static readonly XNamespace Dgml = "http://schemas.microsoft.com/vs/2009/dgml";

    private readonly Dictionary<Guid, XElement> nodes = new();
    private readonly List<XElement> links = new();

    private DgmlEntityStoreGraph()
    {
    }

    public static DgmlEntityStoreGraph Build(IEntityStore entityStore)
    {
        ValidationHelper.IsNotNull(entityStore, nameof(entityStore));

        var graph = new DgmlEntityStoreGraph();

        foreach (EntityBase entity in entityStore.Entities)
        {
            graph.GetOrAddNode(entity);
        }

        foreach (TimeSeriesBase target in entityStore.Entities.OfType<TimeSeriesBase>())
        {
            foreach (TimeSeriesBase source in entityStore.TimeSeriesDependencyGraph.GetSources(target))
            {
                // A source missing from the store's entity list still gets a node, so no link
                // points at an absent node.
                graph.GetOrAddNode(source);
                graph.links.Add(new XElement(Dgml + "Link",
                                             new XAttribute("Source", source.Id),
                                             new XAttribute("Target", target.Id)));
            }
        }

        return graph;
    }

    /// <summary>
    /// Marks the series of the computation with their place in its order.
    /// </summary>
    public void AddComputationContext(ComputeManagerContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        for (int i = 0; i < context.Graph.Nodes.Count; i++)
        {
            // GetOrAddNode also adds series that are not in the store. A later call overwrites the
            // attribute, so when several contexts are added, the last one's order wins.
            GetOrAddNode(context.Graph.Nodes[i]).SetAttributeValue("ComputationOrder", i);
        }
    }

    public void Save(TextWriter writer)
    {
        ValidationHelper.IsNotNull(writer, nameof(writer));

        new XDocument(new XElement(Dgml + "DirectedGraph",
                                   new XElement(Dgml + "Nodes", nodes.Values),
                                   new XElement(Dgml + "Links", links)))
           .Save(writer);
    }

    private XElement GetOrAddNode(EntityBase entity)
    {
        if (!nodes.TryGetValue(entity.Id, out XElement? node))
        {
            // Label falls back to the identifier's text when the entity has no name, and Category
            // is the entity's runtime type name.
            nodes[entity.Id] = node = new XElement(Dgml + "Node",
                                                   new XAttribute("Id", entity.Id),
                                                   new XAttribute("Label", entity.Name ?? entity.Id.ToString()),
                                                   new XAttribute("Category", entity.GetType().Name));
        }

        return node;
    }
}
