namespace FendaVia.Em2s.Execution;

/// <summary>
/// Registers a service that the entity store's time-series managers resolve, such as their
/// repository managers.
/// </summary>
public interface IEntityStoreServiceRegistration
{
    void RegisterEntityStoreService(Type contractType, Type implementationType);

    void RegisterEntityStoreService(Type contractType, object instance);
}
