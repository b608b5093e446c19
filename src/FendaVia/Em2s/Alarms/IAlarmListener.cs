namespace FendaVia.Em2s.Alarms;

/// <summary>
/// Told by the runtime of what happens to its alarms.
/// </summary>
public interface IAlarmListener
{
    void Raise(IAlarm alarm);

    void End(IAlarm alarm);

    void Acknowledge(AlarmSample sample, string userName);
}
