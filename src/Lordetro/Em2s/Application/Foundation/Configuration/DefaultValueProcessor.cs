/*
 * Applies defaults to an object by running, in enumeration order, every registered handler whose
 * CanHandle accepts it. Several handlers may change the same instance, and an instance no handler
 * accepts is left unchanged.
 */
using Lordetro.Em2s.Configuration.Services;

namespace Lordetro.Em2s.Application.Foundation.Configuration;

internal sealed class DefaultValueProcessor : IDefaultValueProcessor
{
    private readonly IEnumerable<DefaultValueProcessorHandler> handlers;

    public DefaultValueProcessor(IEnumerable<DefaultValueProcessorHandler> handlers)
    {
        this.handlers = handlers;
    }

    public void ApplyDefaultValues(object instance)
    {
        foreach (var handler in handlers.Where(h => h.CanHandle(instance)))
        {
            handler.ApplyDefaultValues(instance);
        }
    }
}
