namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Internal interface of <see cref="IEm2sRuntime"/>.
/// </summary>
internal interface IEm2sRuntimeInternal : IEm2sRuntime
{
    /// <summary>
    /// Resets the maintenance state of the runtime.
    /// </summary>
    internal void ResetMaintenanceState();

    /// <summary>
    /// Toggles the maintenance state of the runtime.
    /// </summary>
    internal void ToggleMaintenanceState();
}
