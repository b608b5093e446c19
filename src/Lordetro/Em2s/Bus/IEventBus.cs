namespace Lordetro.Em2s.Bus;

/// <summary>
/// Publishes messages to the subscribers of their type.
/// </summary>
public interface IEventBus
{
    Task PublishAsync<T>(T message, CancellationToken cancellationToken = default);
}
