/*
 * Defines the handler contract and a generic base that limits a handler to instances of one
 * reference type. The object overload casts the instance and forwards it to the typed overload.
 */
namespace Lordetro.Em2s.Application.Foundation.Configuration;

internal abstract class DefaultValueProcessorHandler
{
    public abstract bool CanHandle(object instance);
    public abstract void ApplyDefaultValues(object instance);
}

internal abstract class DefaultValueProcessorHandler<TType> : DefaultValueProcessorHandler
    where TType : class
{
    public abstract void ApplyDefaultValues(TType instance);

    public override bool CanHandle(object instance)
    {
        return instance is TType;
    }

    public override void ApplyDefaultValues(object instance)
    {
        // A non-matching instance is ignored here rather than rejected, so calling this without
        // CanHandle has no effect.
        if (instance is TType typedInstance)
        {
            ApplyDefaultValues(typedInstance);
        }
    }
}
