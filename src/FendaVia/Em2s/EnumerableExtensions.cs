using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    public static IEnumerable<T> OfType<T>(this IReadOnlyEntitiesCollection entities, Type type)
    {
        return entities.Where(type.IsInstanceOfType).Cast<T>();
    }
}
