namespace FendaVia.Em2s.Alarms;

/// <summary>
/// One occurrence of an alarm, which a user acknowledges.
/// </summary>
public class AlarmSample
{
}
