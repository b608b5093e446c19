using FendaVia.Em2s;

namespace Lordetro.Em2s.Bus;

/// <summary>
/// In-process bus behind both IEventBus and IInternalEventBus. Nothing in the application
/// subscribes to bus messages, so a publish checks the message and completes.
/// </summary>
internal class InProcessEventBus : IEventBus, IInternalEventBus
{
    public Task PublishAsync<T>(T message, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(message, nameof(message));

        return Task.CompletedTask;
    }
}
