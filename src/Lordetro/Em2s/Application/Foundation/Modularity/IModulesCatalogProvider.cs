namespace Lordetro.Em2s.Application.Foundation.Modularity;

/// <summary>
/// Services for getting the current catalog of modules for the application.
/// </summary>
public interface IModulesCatalogProvider
{
    /// <summary>
    /// Returns the application's current modules catalog.
    /// </summary>
    Task<ModulesCatalog> GetAsync();
}
