/*
 * Builds an ObjectDisposedException whose object name is the instance's full type name.
 */
namespace FendaVia.Em2s.Identity.Common;

public static class ExceptionHelper
{
    public static Exception CreateObjectDisposed(object instance)
    {
        return new ObjectDisposedException(instance.GetType().FullName);
    }
}
