/*
 * Records one service type registered with AddVersioned, as a singleton marker.
 */
namespace FendaVia.Em2s.Runtime.VersionScope;

public class VersionedServiceRegistration(Type serviceType)
{
    public Type ServiceType { get; } = serviceType;
}
