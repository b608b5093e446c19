/*
 * Throws TException, built through its one-string constructor, with the message when the condition
 * is false.
 */
namespace FendaVia.Em2s;

public static class ContractReboot
{
    public static void Requires<TException>(bool condition, string message) where TException : Exception
    {
        if (!condition)
        {
            throw (TException)Activator.CreateInstance(typeof(TException), message)!;
        }
    }
}
