/*
 * Runs an action concurrently on each item through Parallel.ForEach and returns when all the items
 * are done.
 */
namespace FendaVia.Em2s;

public static class ParallelHelper
{
    public static void ForEach<T>(IEnumerable<T> source, Action<T> action)
    {
        Parallel.ForEach(source, action);
    }
}
