/*
 * Adds an options extension that defers registering T as the versioned formatted data sample
 * converter until the post-configure services step, returning the same options for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Runtime.Configuration;

public static class RuntimeTimeSeriesDataSampleConvertorSetupExtensions
{
    public static Em2sRuntimeOptions UseFormattedDataSampleConverter<T>(this Em2sRuntimeOptions context)
        where T : IFormattedDataSampleConverter
    {
        ValidationHelper.IsNotNull(context, nameof(context));


        context.PostConfigureServices(services =>
        {
            services.AddVersioned<IFormattedDataSampleConverter, T>();
        });

        return context;
    }
}
