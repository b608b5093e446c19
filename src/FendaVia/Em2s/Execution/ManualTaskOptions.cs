/*
 * Options of a task run on demand. Each instance gets a freshly generated UniqueId through the
 * base constructor.
 */
namespace FendaVia.Em2s.Execution;

public class ManualTaskOptions : RunnableTaskOptions
{
    public ManualTaskOptions()
        : base(true)
    {
    }
}
