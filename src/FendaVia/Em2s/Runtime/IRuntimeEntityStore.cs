/*
 * Declares a lookup that returns the entities matching the given object criteria.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Runtime;

internal interface IRuntimeEntityStore
{
    IEntityBase[] Find(ObjectCriteria criteria);
}
