namespace FendaVia.Em2s.Execution;

/// <summary>
/// A service told of each step of a simulation's loading and starting.
/// </summary>
public interface IExecutionApplicationService
{
    void Loading(IExecutionApplicationServiceLoadingContext context);

    void Loaded(IExecutionApplicationServiceLoadedContext context);

    void Starting(IExecutionApplicationServiceStartingContext context);
}

public interface IExecutionApplicationServiceManager
{
    void Loading(IExecutionApplicationServiceLoadingContext context);

    void Loaded(IExecutionApplicationServiceLoadedContext context);

    void Starting(IExecutionApplicationServiceStartingContext context);
}
