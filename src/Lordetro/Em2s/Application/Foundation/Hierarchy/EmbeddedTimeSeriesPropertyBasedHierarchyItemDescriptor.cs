/*
 * Marks a time series that was reached as an embedded value of its owning entity. It adds nothing
 * to the base, so the type alone records how the series was found during the member walk.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using System;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

internal class EmbeddedTimeSeriesPropertyBasedHierarchyItemDescriptor : TimeSeriesPropertyBasedHierarchyItemDescriptorBase
{
    internal EmbeddedTimeSeriesPropertyBasedHierarchyItemDescriptor(
        TimeSeriesBase timeSeries,
        LocalizableString entityPropertyDisplayName,
        string referencingPropertyName,
        Guid referencingEntityIdentifier,
        string pathToProperty)
        : base(timeSeries, entityPropertyDisplayName, referencingPropertyName, referencingEntityIdentifier, pathToProperty)
    {
    }
}
