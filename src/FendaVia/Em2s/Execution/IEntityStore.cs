/*
 * Contract for the store of one simulation's entities. Load fills it for a simulation; after that,
 * entities are looked up by id or by type. The store also exposes the execution repository and the
 * time-series dependency graph.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// The entities of one simulation, loaded from its configuration version.
/// </summary>
public interface IEntityStore : IEm2sServiceProvider
{
    bool IsLoaded { get; }

    Simulation Simulation { get; }

    IReadOnlyEntitiesCollection Entities { get; }

    IExecutionRepository ExecutionRepository { get; }

    ITimeSeriesDependencyGraph TimeSeriesDependencyGraph { get; }

    void AddEntity(EntityBase entity);

    EntityBase GetEntityById(Guid id);

    IReadOnlyList<EntityBase> GetEntities(Type type);

    void Load(Simulation simulation, EntityStoreLoadOptions options);
}
