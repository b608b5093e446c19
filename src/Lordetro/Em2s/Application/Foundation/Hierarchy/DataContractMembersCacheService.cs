/*
 * Lists and caches, per type, the properties worth walking when looking for nested objects and
 * time series. Value types, strings and geometry types yield none. For other types it keeps data
 * members that are not primitive, not the parent reference and not attached-property collections.
 * Results live in a concurrent dictionary, so in the usual case each type is reflected once.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

internal class DataContractMembersCacheService
{
    private readonly string[] excludedProperties = new[] { nameof(AttachedProperty.ParentReference) };
    private readonly Type[] excludedMemberTypes = new[] { typeof(string), typeof(Aspose.Cells.Drawing.Geometry) };

    private readonly ConcurrentDictionary<Type, List<PropertyInfoDescriptor>> dataContractMembers = new();

    internal IEnumerable<PropertyInfoDescriptor> GetDiscoverableMembers(Type type)
    {
        if(type.IsValueType || IsManagedType(type))
        {
            return Array.Empty<PropertyInfoDescriptor>();
        }

        if (dataContractMembers.TryGetValue(type, out var members))
        {
            return members;
        }

        var result = BuildPropertyInfoDescriptors(type);

        // Concurrent first calls for one type may each build a list. TryAdd keeps the first one
        // stored, and each caller returns the list it built, which has the same contents.
        dataContractMembers.TryAdd(type, result);

        return result;
    }

    private List<PropertyInfoDescriptor> BuildPropertyInfoDescriptors(Type type)
    {
        var result = new List<PropertyInfoDescriptor>();

        foreach(var item in EntityReflectionHelpers.GetProperties(type))
        {
                if (excludedProperties.Contains(item.Name))
                {
                    continue;
                }

                if (!item.IsDataMember())
                {
                    continue;
                }

                if (item.PropertyType.IsPrimitive)
                {
                    continue;
                }

                if (typeof(Collection<AttachedProperty>).IsAssignableFrom(item.PropertyType))
                {
                    continue;
                }

                if (type.IsValueType || IsManagedType(type))
                {
                    continue;
                }

                result.Add(new(item));
            }

        return result;
    }

    private bool IsManagedType(Type propertyType)
    {
        // True for string, the geometry type, and anything assignable to them, such as subclasses.
        return excludedMemberTypes.Any(managedType => managedType.IsAssignableFrom(propertyType));
    }
}
