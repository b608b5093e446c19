/*
 * Identifies a time series found in the hierarchy. It holds the series itself as Entity, the id of
 * the entity that refers to it, a display name, and the dotted path to the property. The path is
 * built on first read and kept.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using System;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

internal abstract class TimeSeriesPropertyBasedHierarchyItemDescriptorBase : EntityHierarchyItemDescriptorBase
{
    private readonly string referencingPropertyName;
    private readonly string pathToProperty;
    /// <summary>
    /// Holds the cached result of BuildReferencingPropertyName. An empty result is recomputed on
    /// each read, because the getter tests for null or empty.
    /// </summary>
    private string entityPropertyPath;

    protected TimeSeriesPropertyBasedHierarchyItemDescriptorBase(
        EntityBase entity,
        LocalizableString entityPropertyDisplayName,
        string referencingPropertyName,
        Guid referencingEntityIdentifier,
        string pathToProperty)
        : base(entity)
    {
        this.referencingPropertyName = referencingPropertyName;
        this.pathToProperty = pathToProperty;
        ReferencingEntityIdentifier = referencingEntityIdentifier;
        EntityPropertyDisplayName = entityPropertyDisplayName;
    }

    internal Guid ReferencingEntityIdentifier { get; }
    internal LocalizableString EntityPropertyDisplayName { get; }

    internal string EntityPropertyPath
    {
        get
        {
            // It's necessary to create a name path in cases where the referencing property name is nested in a custom entity,
            // for example: Entity1.Entity2.FirstTimeSeries.
            if (string.IsNullOrEmpty(entityPropertyPath))
            {
                entityPropertyPath = BuildReferencingPropertyName();
            }

            return entityPropertyPath;
        }
    }

    /// <summary>
    /// Example: an empty path and name Flows[0] give Flows[0]; path Settings with the same name
    /// gives Settings.Flows[0].
    /// </summary>
    private string BuildReferencingPropertyName()
    {
        return string.IsNullOrEmpty(pathToProperty)
            ? referencingPropertyName
            : pathToProperty + "." + referencingPropertyName;
    }
}
