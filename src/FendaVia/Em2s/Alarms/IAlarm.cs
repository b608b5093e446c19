namespace FendaVia.Em2s.Alarms;

/// <summary>
/// An alarm raised by the runtime; listeners are told when it is raised and when it ends.
/// </summary>
public interface IAlarm
{
}
