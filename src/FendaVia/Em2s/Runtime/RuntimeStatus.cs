namespace FendaVia.Em2s.Runtime;

/// <summary>
/// The runtimes name some statuses differently; each second name is an alias of the first, so
/// every reader agrees on the value.
/// </summary>
public enum RuntimeStatus
{
    Created,
    Starting,
    Operational,
    Maintenance,
    Faulted,
    Stopping,
    Stopped,

    Unknown = Created,
    Running = Operational,
    Initialized = Operational,
    InMaintenance = Maintenance,
    Error = Faulted
}
