/*
 * Checks that the IAlarmListener resolved from a host started in Minimal mode forwards raise, end
 * and acknowledge calls to the listeners in RuntimeAlarmManagerOptions, in the order they were
 * added. Both recording listeners write tagged entries to one shared list, so the list's order
 * shows both the call order and the listener order.
 */
using FendaVia.Em2s.Alarms;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Alarms;

[Collection("Database")]
public class AlarmListenerTests
{
    /// <summary>
    /// Resets the shared test database before each test, since this class runs in the Database
    /// collection with the other tests that use it.
    /// </summary>
    public AlarmListenerTests() => TestDatabase.Reset();

    [Fact]
    public async Task TheRuntimeListenerPassesEachEventToTheConfiguredListenersInOrder()
    {
        var calls = new List<string>();
        await using var app = await StartAsync(["--Em2s:Mode=Minimal"], runtime => runtime.Services.Configure<RuntimeAlarmManagerOptions>(options =>
        {
            options.Listeners.Add(new RecordingListener("first", calls));
            options.Listeners.Add(new RecordingListener("second", calls));
        }));
        var listener = app.Services.GetRequiredService<IAlarmListener>();
        var alarm = new Alarm();

        listener.Raise(alarm);
        listener.End(alarm);
        listener.Acknowledge(new AlarmSample(), "bob");

        // Both listeners handle an event before the next event is passed on. Acknowledgement
        // entries carry the user name in place of a verb.
        Assert.Equal(["first raise", "second raise", "first end", "second end", "first bob", "second bob"], calls);
    }

    private sealed class Alarm : IAlarm;

    private sealed class RecordingListener(string name, List<string> calls) : IAlarmListener
    {
        public void Raise(IAlarm alarm) => calls.Add($"{name} raise");

        public void End(IAlarm alarm) => calls.Add($"{name} end");

        public void Acknowledge(AlarmSample sample, string userName) => calls.Add($"{name} {userName}");
    }
}
