/*
 * Merges per-type registration maps of attached entities, attached properties and attached scalar
 * time series into the stores inherited from the base service. Each method walks the incoming map
 * by owner type, creates an empty list for any type not seen before, then appends the new items.
 * Entities and time series reject a repeated tag for the same owner type. Properties skip types
 * that are already registered and reject types that are not AttachedProperty subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Em2s.Runtime
{
  internal class RuntimeEntityExtensionService : EntityExtensionServiceBase
  {
    /// <summary>
    /// These internal properties give code elsewhere in the assembly read access to the merged
    /// stores.
    /// </summary>
    internal AttachedEntityRegistrations AttachedEntitiesRegistrationsInternal => AttachedEntitiesRegistrations;
    internal AttachedPropertyRegistrations AttachedPropertiesRegistrationsInternal => AttachedPropertiesRegistrations;
    internal AttachedScalarTimeSeriesRegistrations AttachedScalarTimeSeriesRegistrationsInternal => AttachedScalarTimeSeriesRegistrations;

    public void RegisterAttachedEntities(AttachedEntityRegistrations attachedEntityRegistrations)
    {
      ValidationHelper.IsNotNull(attachedEntityRegistrations, nameof(attachedEntityRegistrations));

      foreach (KeyValuePair<Type, List<BaseAttachedEntityRegistrationConfiguration>> attachedEntityRegistration in attachedEntityRegistrations)
      {
        // The list is stored before any item is checked, so an owner type that arrives with an
        // empty list still gets an empty entry.
        if (!AttachedEntitiesRegistrations.TryGetValue(attachedEntityRegistration.Key, out List<BaseAttachedEntityRegistrationConfiguration> currentRegistrations))
        {
          AttachedEntitiesRegistrations[attachedEntityRegistration.Key] = currentRegistrations = new List<BaseAttachedEntityRegistrationConfiguration>();
        }
        foreach (BaseAttachedEntityRegistrationConfiguration configuration in attachedEntityRegistration.Value)
        {
          // The check sees configurations added earlier in this same call, so two incoming items
          // with one tag also throw. Items added before the throw stay registered.
          if (currentRegistrations.Any((BaseAttachedEntityRegistrationConfiguration r) => r.Tag == configuration.Tag))
          {
            throw new InvalidOperationException($"An entity was already attached with the tag {configuration.Tag} for the type {attachedEntityRegistration.Key.FullName}");
          }
          currentRegistrations.Add(configuration);
        }
      }
    }

    public void RegisterAttachedProperties(AttachedPropertyRegistrations propertiesRegistrations)
    {
      ValidationHelper.IsNotNull(propertiesRegistrations, nameof(propertiesRegistrations));

      foreach (KeyValuePair<Type, List<Type>> propertyRegistration in propertiesRegistrations)
      {
        if (!AttachedPropertiesRegistrations.TryGetValue(propertyRegistration.Key, out List<Type> registrations))
        {
          AttachedPropertiesRegistrations[propertyRegistration.Key] = registrations = new List<Type>();
        }
        // The query is lazy, so All runs for each item after the earlier ones have been added. A
        // type listed twice, such as [A, A], is added once, and types that are already present are
        // skipped without an error.
        foreach (Type notAlreadyRegisteredPropertyType in from attachedPropertyType in propertyRegistration.Value
                                                          where registrations.All((Type t) => t != attachedPropertyType)
                                                          select attachedPropertyType)
        {
          // Only types that are not yet registered reach this check.
          if (!typeof(AttachedProperty).IsAssignableFrom(notAlreadyRegisteredPropertyType))
          {
            throw new InvalidOperationException("The type " + notAlreadyRegisteredPropertyType.Name + " does not inherit from AttachedPropertyType for the type " + propertyRegistration.Key.FullName);
          }
          registrations.Add(notAlreadyRegisteredPropertyType);
        }
      }
    }

    public void RegisterAttachedScalarTimeSeries(AttachedScalarTimeSeriesRegistrations attachedTimeSeriesRegistrations)
    {
      ValidationHelper.IsNotNull(attachedTimeSeriesRegistrations, nameof(attachedTimeSeriesRegistrations));

      foreach (KeyValuePair<Type, List<AttachedScalarTimeSeriesRegistrationConfiguration>> attachedTimeSeriesRegistration in attachedTimeSeriesRegistrations)
      {
        if (!AttachedScalarTimeSeriesRegistrations.TryGetValue(attachedTimeSeriesRegistration.Key, out List<AttachedScalarTimeSeriesRegistrationConfiguration> currentRegistrations))
        {
          AttachedScalarTimeSeriesRegistrations[attachedTimeSeriesRegistration.Key] = currentRegistrations = new List<AttachedScalarTimeSeriesRegistrationConfiguration>();
        }
        foreach (AttachedScalarTimeSeriesRegistrationConfiguration configuration in attachedTimeSeriesRegistration.Value)
        {
          // As with entities, a repeated tag throws even within a single call. Configurations
          // added before the throw stay in the store.
          if (currentRegistrations.Any((AttachedScalarTimeSeriesRegistrationConfiguration r) => r.Tag == configuration.Tag))
          {
            throw new InvalidOperationException($"A time series was already attached with the tag {configuration.Tag} for the type {attachedTimeSeriesRegistration.Key.FullName}");
          }
          currentRegistrations.Add(configuration);
        }
      }
    }
  }
}
