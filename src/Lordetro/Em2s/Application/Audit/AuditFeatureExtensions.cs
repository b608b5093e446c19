using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Audit
{
    public static class AuditFeatureExtensions
    {
        /// <summary>
        /// Registers into the one <see cref="AuditLogActionRegistrations"/> instance of the service
        /// collection, the one AuditLogService reads. AddAuditLog and this hook each add it only
        /// when it is not there yet, so they may be called in either order.
        /// </summary>
        public static void Audit(this RuntimeFeatures features, Action<AuditOptions> configure)
        {
            ValidationHelper.IsNotNull(configure, nameof(configure));

            features.Services.TryAddSingleton(new AuditLogActionRegistrations());
            var registrations = (AuditLogActionRegistrations)features.Services
                .Single(descriptor => descriptor.ServiceType == typeof(AuditLogActionRegistrations))
                .ImplementationInstance!;

            configure(new AuditOptions(registrations));
        }
    }
}
