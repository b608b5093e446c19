namespace FendaVia.Em2s.Execution;

public class ExecutionApplicationConfiguration
{
    /// <summary>
    /// Entity types of which every version after the first must hold exactly one entity.
    /// </summary>
    public ICollection<Type> SingletonEntityTypes { get; } = new List<Type>();
}
