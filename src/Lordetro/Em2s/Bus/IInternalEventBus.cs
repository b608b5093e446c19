namespace Lordetro.Em2s.Bus;

/// <summary>
/// Publishes messages inside the application. Messages are routed by the type argument T, so
/// callers declare the variable with the contract interface (for example IUserUpdated).
/// </summary>
public interface IInternalEventBus
{
    Task PublishAsync<T>(T message, CancellationToken cancellationToken = default);
}
