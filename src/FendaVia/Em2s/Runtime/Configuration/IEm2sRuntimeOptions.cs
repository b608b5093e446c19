/*
 * Gives option builders access to the configuration and the service collection they register
 * services in.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime.Configuration;

public interface IEm2sRuntimeOptions
{
    IConfiguration Configuration { get; }

    IServiceCollection Services { get; }
}
