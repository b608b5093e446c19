using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime.Compute;

/// <summary>
/// Класс обеспечивает передачу параметров задачи вычисления временных рядов
/// </summary>
internal class ComputeTaskOptions : RunnableTaskOptions
{
    /// <summary>
    /// Passes true to the base options; instances are created only through Create.
    /// </summary>
    private ComputeTaskOptions()
        : base(true)
    {
    }

    /// <summary>
    /// Создает опции
    /// </summary>
    internal static ComputeTaskOptions Create() { return new ComputeTaskOptions(); }

    /// <summary>
    /// Переопределяемое свойство, указывающее возможность concurrent выполнения задач
    /// </summary>
    internal override bool AllowConcurrentExecutionInternal
    {
        // Always reports concurrent execution as allowed; exclusivity is enforced by the
        // computation mutex instead.
        get { return true; }
    }
}
