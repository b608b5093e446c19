namespace FendaVia.Em2s.Execution;

/// <summary>
/// The steps of a simulation's life a runtime module is told of: loading its entities, starting
/// (where it adds the tasks to schedule), started and closing.
/// </summary>
public interface IExecutionApplicationModule
{
    void Loading(ExecutionApplicationLoadingContext context);

    void Loaded(ExecutionApplicationLoadedContext context);

    void Starting(ExecutionApplicationStartingContext context);

    void Started(ExecutionApplicationModuleStartedContext context);

    void Closing(ExecutionApplicationClosingContext context);
}
