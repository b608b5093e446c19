namespace Lordetro.Em2s.Application.EntityStates;

/// <summary>
/// Entity states repository.
/// </summary>
public interface IEntityStatesRepository
{
    /// <summary>
    /// Simulation id of the default entity states.
    /// </summary>
    public const int DefaultSimulationId = -1;

    /// <summary>
    /// Get the states of an entity.
    /// </summary>
    /// <param name="entityId">ID of the entity.</param>
    /// <param name="properties">List of properties to retrieve the states of.</param>
    /// <param name="simulationId">If the caller want to get the entity states for a specific simulation, the id of the simulation.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>The entity states.</returns>
    Task<IReadOnlyCollection<EntityState>> GetStatesAsync(
            Guid entityId,
            IReadOnlyCollection<EntityProperty> properties,
            int simulationId = DefaultSimulationId,
            CancellationToken? cancellationToken = default);

    /// <summary>
    /// Set entity states.
    /// </summary>
    /// <param name="entityId">ID of the entity.</param>
    /// <param name="states">States to set.</param>
    /// <param name="simulationId">If the caller wants to set the entity states for a specific simulation, the id of the simulation.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    Task SetStatesAsync(
        Guid entityId,
        IReadOnlyCollection<EntityState> states,
        int simulationId = DefaultSimulationId,
        CancellationToken? cancellationToken = default);
}
