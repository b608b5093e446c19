/*
 * Marks a time series that an entity refers to without embedding it, or that is attached through a
 * scalar mapping. The base class holds all the data, so the type alone records how the series was
 * found.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using System;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

internal class ReferenceTimeSeriesPropertyBasedHierarchyItemDescriptor : TimeSeriesPropertyBasedHierarchyItemDescriptorBase
{
    internal ReferenceTimeSeriesPropertyBasedHierarchyItemDescriptor(
        TimeSeriesBase timeSeries,
        LocalizableString entityPropertyDisplayName,
        string referencingPropertyName,
        Guid referencingEntityIdentifier,
        string pathToProperty)
        : base(timeSeries, entityPropertyDisplayName, referencingPropertyName, referencingEntityIdentifier, pathToProperty)
    {
    }
}
