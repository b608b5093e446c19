namespace Lordetro.Em2s.Application.Foundation.Configuration;

/// <summary>
/// A non-generic base lets handlers for different target types be resolved together as one
/// collection.
/// </summary>
internal abstract class DefaultValueProcessorHandler
{
    public abstract bool CanHandle(object instance);
    public abstract void ApplyDefaultValues(object instance);
}
