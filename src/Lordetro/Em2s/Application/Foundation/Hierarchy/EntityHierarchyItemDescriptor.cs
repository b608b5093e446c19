/*
 * Describes one entity in the hierarchy together with the items nested under it. The constructor
 * walks the entity's discoverable members, following embedded objects, collections and attached
 * properties, and adds a descriptor for each time series it meets. The builder then calls
 * PopulateAttachedScalarTimeSeries and PopulateChildren to add mapped scalar series and child
 * entity descriptors. Each child does its own walk. Series found by the walk record the id of the
 * walked entity's root and a dotted path such as Settings.Curves[2].
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

internal class EntityHierarchyItemDescriptor : EntityHierarchyItemDescriptorBase
{
    private readonly DataContractMembersCacheService dataContractMembersCacheService;
    /// <summary>
    /// When true, the member walk is skipped, so only the scalar mappings and children added later
    /// fill NestedEntitiesDescriptor. Children inherit the flag.
    /// </summary>
    private readonly bool bypassEntityMembersDiscovery;

    /// <summary>
    /// Holds time series descriptors and child entity descriptors in the order they were added:
    /// walk results first, then whatever later calls append.
    /// </summary>
    internal List<EntityHierarchyItemDescriptorBase> NestedEntitiesDescriptor {get;} = new ();

    internal EntityHierarchyItemDescriptor(
        EntityBase entity,
        DataContractMembersCacheService dataContractMembersCacheService,
        bool bypassEntityMembersDiscovery)
        : base(entity)
    {
        this.dataContractMembersCacheService = dataContractMembersCacheService;
        this.bypassEntityMembersDiscovery = bypassEntityMembersDiscovery;

        PopulateHierarchyItemDependencies(entity);
    }

    internal void PopulateChildren(IEnumerable<EntityBase> entities)
    {
        foreach (var entity in entities)
        {
            if (entity.GetRoot() != entity)
            {
                continue;
            }

            // The Id is compared against every entry, time series descriptors included, so calling
            // PopulateChildren twice with the same entities adds each child once.
            if (NestedEntitiesDescriptor.Any(e => e.Entity.Id.Equals(entity.Id)))
            {
                continue;
            }

            AppendChildEntity(entity);
        }
    }

    internal void PopulateAttachedScalarTimeSeries(IEntityStore entityStore)
    {
        // Each mapping becomes a reference descriptor named after the series. It takes the mapping
        // tag as property name, this entity's own Id and an empty base path, so its
        // EntityPropertyPath is just the tag.
        var timeSeriesMappings = Entity.GetAttachedScalarTimeSeriesMappings(entityStore);

        foreach (var timeSeriesMapping in timeSeriesMappings)
        {
            AppendReferenceTimeSeries(
                timeSeriesMapping.TimeSeries,
                LocalizableString.FromString(timeSeriesMapping.TimeSeries.Name),
                timeSeriesMapping.Tag,
                Entity.Id,
                string.Empty);
        }
    }

    private void PopulateHierarchyItemDependencies(EntityBase entity)
    {
        // Time series found anywhere inside the entity are attributed to the root's Id. An entity
        // whose GetRoot result is not an IObjectBase, including null, stands as its own root.
        var rootId = ((entity.GetRoot() as IObjectBase) ?? entity).Id;

        PopulateHierarchyItemDependencies(entity, rootId);
    }

    private void PopulateHierarchyItemDependencies(object entity, Guid rootId, string basePath = null)
    {
        // Time series are leaves and are never walked into; with the bypass flag set, nothing is
        // walked at all.
        if (entity is TimeSeriesBase || bypassEntityMembersDiscovery)
        {
            return;
        }

        var entityMembers = dataContractMembersCacheService.GetDiscoverableMembers(entity.GetType());

        foreach (var member in entityMembers)
        {
            if (member.PropertyInfo.GetCustomAttributes<ExcludeFromHierarchyAttribute>(inherit: true).Any())
            {
                continue;
            }

            var propertyValue = member.PropertyInfo.GetValue(entity);

            if (propertyValue is null)
            {
                continue;
            }

            switch (propertyValue)
            {
                case IEntityReference entityReference:
                    FillEntityReferenceDependency(entityReference, member, rootId, basePath);
                    break;

                case IEntityCollection entityCollection:
                    FillEntityCollectionDependencies(entityCollection, member, rootId, basePath);
                    break;

                default:
                    FillOtherDependencies(propertyValue, member, rootId, basePath);
                    break;

            }
        }

        if (entity is not EntityBase entityBase)
        {
            return;
        }

        // Attached properties are walked under a path segment named after the attached object's
        // type. For example, base Settings and type ColorInfo give Settings.ColorInfo.
        foreach (var item in entityBase.AttachedProperties)
        {
            PopulateHierarchyItemDependencies(item, rootId, BuildPropertyPath(basePath, item.GetType().Name));
        }
    }

    /// <summary>
    /// Example: a null or empty base with part Curves[0] gives Curves[0]; base Settings gives
    /// Settings.Curves[0].
    /// </summary>
    private static string BuildPropertyPath(string basePath, string intermediatePart)
    {
        return string.IsNullOrEmpty(basePath)
            ? intermediatePart
            : basePath + "." + intermediatePart;
    }

    private void FillOtherDependencies(
        object propertyValue,
        PropertyInfoDescriptor member,
        Guid rootId,
        string basePath)
    {
        var dataMemberAttribute = AttributesCache.Get<DataMemberAttribute>(member.PropertyInfo, true);
        var intermediatePart = dataMemberAttribute?.Name ?? member.PropertyInfo.Name;

        // Each element is indexed by its position in the enumeration, time series included. A
        // series at index 1 of property Curves is recorded with name Curves[1] under the current
        // base path. Any other element there is walked under base path plus Curves[1].
        if (member.PropertyInfo.PropertyType.IsCollection())
        {
            var enumerable = (IEnumerable)propertyValue;

            var index = 0;

            foreach (var item in enumerable)
            {
                if (item is TimeSeriesBase timeSeries)
                {
                    AppendEmbeddedTimeSeries(timeSeries, member, rootId, basePath, index);
                }
                else
                {
                    PopulateHierarchyItemDependencies(item, rootId, BuildPropertyPath(basePath, $"{intermediatePart}[{index}]"));
                }

                index++;
            }
        }
        else
        {
            PopulateHierarchyItemDependencies(propertyValue, rootId, BuildPropertyPath(basePath, intermediatePart));
        }
    }

    private void FillEntityReferenceDependency(
        IEntityReference entityReference,
        PropertyInfoDescriptor propertyInfoDescriptor,
        Guid rootId, string basePath, int? index = null)
    {
        if (entityReference.Instance is null)
        {
            return;
        }

        // A time series behind a reference becomes an embedded or a reference descriptor depending
        // on IsEmbedded. The index, when an entity collection supplies one, is appended to the
        // property name.
        if (entityReference.Instance is TimeSeriesBase timeSeries)
        {
            if (entityReference.IsEmbedded)
            {
                AppendEmbeddedTimeSeries(timeSeries, propertyInfoDescriptor, rootId, basePath, index);

                return;
            }

            AppendReferenceTimeSeries(timeSeries, propertyInfoDescriptor, rootId, basePath, index);

            return;
        }

        // Only embedded objects are walked into; a non-embedded reference to anything other than a
        // time series adds nothing.
        if (!entityReference.IsEmbedded)
        {
            return;
        }

        var dataMemberAttribute = AttributesCache.Get<DataMemberAttribute>(propertyInfoDescriptor.PropertyInfo, true);
        var intermediatePart = dataMemberAttribute?.Name ?? propertyInfoDescriptor.PropertyInfo.Name;
        PopulateHierarchyItemDependencies(entityReference.Instance, rootId, BuildPropertyPath(basePath, intermediatePart + (index is null ? "" : $"[{index}]")));
    }

    private void FillEntityCollectionDependencies(
        IEntityCollection entityCollection,
        PropertyInfoDescriptor propertyInfoDescriptor,
        Guid rootId, string basePath)
    {
        // The index counts only IEntityReference elements, so skipped elements leave no gaps.
        // References at enumeration positions 0 and 2, with a non-reference at 1, become [0] and
        // [1].
        var count = 0;

        foreach (var element in entityCollection.EntityReferenceCollection)
        {
            if (element is not IEntityReference entityReference)
            {
                continue;
            }

            FillEntityReferenceDependency(entityReference, propertyInfoDescriptor, rootId, basePath, count);

            count++;
        }
    }

    private void AppendEmbeddedTimeSeries(
        TimeSeriesBase timeSeries,
        PropertyInfoDescriptor propertyInfoDescriptor,
        Guid rootId, string basePath, int? index = null)
    {
        var dataMemberAttribute = AttributesCache.Get<DataMemberAttribute>(propertyInfoDescriptor.PropertyInfo, true);
        // The referencing property name carries the index, while basePath is passed unchanged as
        // the path to the property. EntityPropertyPath joins the two later.
        var timeSeriesDescriptor = new EmbeddedTimeSeriesPropertyBasedHierarchyItemDescriptor(
            timeSeries,
            propertyInfoDescriptor.PropertyLocalizableDisplayName,
            (dataMemberAttribute?.Name ?? propertyInfoDescriptor.PropertyInfo.Name) + (index is null ? "" : $"[{index}]"),
            rootId,
            basePath);

        NestedEntitiesDescriptor.Add(timeSeriesDescriptor);
    }

    private void AppendReferenceTimeSeries(
        TimeSeriesBase timeSeries,
        PropertyInfoDescriptor propertyInfoDescriptor,
        Guid rootId, string basePath, int? index = null)
    {
        var dataMemberAttribute = AttributesCache.Get<DataMemberAttribute>(propertyInfoDescriptor.PropertyInfo, true);

        AppendReferenceTimeSeries(
            timeSeries,
            propertyInfoDescriptor.PropertyLocalizableDisplayName,
            (dataMemberAttribute?.Name ?? propertyInfoDescriptor.PropertyInfo.Name) + (index is null ? "" : $"[{index}]"),
            rootId,
            basePath);
    }

    private void AppendReferenceTimeSeries(
        TimeSeriesBase timeSeries,
        LocalizableString entityPropertyDisplayName,
        string referencingPropertyName,
        Guid rootId, string basePath)
    {
        var timeSeriesDescriptor = new ReferenceTimeSeriesPropertyBasedHierarchyItemDescriptor(
            timeSeries,
            entityPropertyDisplayName,
            referencingPropertyName,
            rootId,
            basePath);

        NestedEntitiesDescriptor.Add(timeSeriesDescriptor);
    }

    private void AppendChildEntity(EntityBase entity)
    {
        // The child gets the same cache service and bypass flag, and its constructor runs the
        // member walk for the child at once.
        var descriptor = new EntityHierarchyItemDescriptor(entity, dataContractMembersCacheService, bypassEntityMembersDiscovery);

        NestedEntitiesDescriptor.Add(descriptor);
    }
}
