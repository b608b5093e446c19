namespace FendaVia.Em2s.Alarms;

/// <summary>
/// The listeners the runtime's listener passes each alarm event on to, in order; modules add
/// theirs with <c>services.Configure&lt;RuntimeAlarmManagerOptions&gt;(o =&gt; o.Listeners.Add(...))</c>.
/// </summary>
public class RuntimeAlarmManagerOptions
{
    public List<IAlarmListener> Listeners { get; } = [];
}
