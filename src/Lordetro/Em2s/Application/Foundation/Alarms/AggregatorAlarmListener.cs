/*
 * Fans each alarm event out to every listener in RuntimeAlarmManagerOptions.Listeners, so callers
 * deal with a single IAlarmListener. The listeners are copied to an array once, at construction,
 * and keep their configured order.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Runtime;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Lordetro.Em2s.Application.Foundation.Alarms;

[ExcludeFromCodeCoverage]
internal class AggregatorAlarmListener : IAlarmListener
{
    private readonly IAlarmListener[] listeners;

    public AggregatorAlarmListener(IOptions<RuntimeAlarmManagerOptions> options)
    {
        ValidationHelper.IsNotNull(options, nameof(options));

        // If Value or Listeners is missing, the array is empty and every call does nothing.
        this.listeners = options?.Value?.Listeners?.ToArray() ?? [];
    }

    public void Acknowledge(AlarmSample sample, string userName)
    {
        // Listeners are called in order with no catch, so an exception from one listener stops the
        // later ones for that call.
        foreach (var listener in this.listeners)
        {
            listener.Acknowledge(sample, userName);
        }
    }

    public void End(IAlarm alarm)
    {
        foreach (var listener in this.listeners)
        {
            listener.End(alarm);
        }
    }

    public void Raise(IAlarm alarm)
    {
        foreach (var listener in this.listeners)
        {
            listener.Raise(alarm);
        }
    }
}
