using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Web.API.Hierarchy;

public static class HierarchyNodeViewManualDataEntryExtensions
{
    /// <summary>
    /// Whether the node is a scalar time series that is not computed, whose values may therefore
    /// be entered by hand.
    /// </summary>
    public static bool HasTimeSeriesManualDataEntry(this HierarchyNodeView nodeView)
    {
        return nodeView.Node is EntityHierarchyNode { Entity: ScalarTimeSeries { ComputeMethod: null } };
    }
}
