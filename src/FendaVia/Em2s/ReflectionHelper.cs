/*
 * Lists the public instance properties of a type, inherited ones included.
 */
using System.Reflection;

namespace FendaVia.Em2s;

public static class ReflectionHelper
{
    public static IEnumerable<PropertyInfo> GetProperties(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
    }
}
