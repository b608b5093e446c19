/*
 * Runs asynchronous work to completion on the calling thread through Nito's AsyncContext,
 * returning any result.
 */
using Nito.AsyncEx;

namespace FendaVia.Em2s;

public static class AsyncHelper
{
    public static void RunSynchronously(Func<Task> action)
    {
        AsyncContext.Run(action);
    }

    public static T RunSynchronously<T>(Func<Task<T>> action)
    {
        return AsyncContext.Run(action);
    }
}
