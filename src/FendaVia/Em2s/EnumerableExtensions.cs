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

    /// <summary>
    /// Copies the items, so the result does not change when the source does.
    /// </summary>
    public static IReadOnlyCollection<T> AsReadOnlyCollection<T>(this IEnumerable<T> source)
    {
        return source.ToList().AsReadOnly();
    }

    public static IEnumerable<T> OfType<T>(this IReadOnlyEntitiesCollection entities, Type type)
    {
        return entities.Where(type.IsInstanceOfType).Cast<T>();
    }
}
