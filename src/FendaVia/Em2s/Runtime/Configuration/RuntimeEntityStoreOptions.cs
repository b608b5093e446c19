namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Encapsulates the options that control the behavior of a runtime entity store loader
/// </summary>
internal class RuntimeEntityStoreOptions
{
    /// <summary>
    /// Gets or sets the collection of types to be loaded in the store
    /// </summary>
    public ICollection<Type> EntityTypesToLoad { get; set; }
}
