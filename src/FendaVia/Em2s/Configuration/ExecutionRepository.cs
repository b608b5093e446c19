using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// No entity type declares execution-time state: everything an entity holds is configuration,
/// read from its version. So a simulation has nothing stored to restore.
/// </summary>
internal sealed class ExecutionRepository : IExecutionRepository
{
    public void Fill(IReadOnlyEntitiesCollection entities)
    {
    }
}
