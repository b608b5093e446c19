using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// A collection of modules registered for the runtime.
/// </summary>
internal class RegisteredModules : ReadOnlyCollection<ModuleInfo>
{
    #region Constructors

    /// <summary>
    /// Creates a new instance of <see cref="RegisteredModules"/>
    /// </summary>
    /// <param name="list">The <see cref="IList{T}"/> of modules to be wrapped</param>
    /// <exception cref="ArgumentNullException">list is null</exception>
    /// <exception cref="ArgumentException">One of the items in list is null</exception>
    public RegisteredModules(IList<ModuleInfo> list) : base(list)
    {
        // These checks run after the base constructor, which already throws on a null list, so
        // they mainly reject null items.
        ValidationHelper.IsNotNull(list, nameof(list));
        ValidationHelper.AllItemsAreNotNull(list, nameof(list));
    }

    /// <summary>
    /// Creates a new instance of <see cref="RegisteredModules"/>
    /// </summary>
    /// <param name="collection">The <see cref="IReadOnlyCollection{T}"/> of modules to be wrapped</param>
    /// <exception cref="ArgumentNullException">collection is null</exception>
    /// <exception cref="ArgumentException">One of the items in collection is null</exception>
    public RegisteredModules(IReadOnlyCollection<ModuleInfo> collection) : base(collection.ToList())
    {
        ValidationHelper.IsNotNull(collection, nameof(collection));
        ValidationHelper.AllItemsAreNotNull(collection, nameof(collection));
    }

    #endregion

    #region Properties

    /// <summary>
    /// The array of runtime modules
    /// </summary>
    public IRuntimeModule[] Modules => Items.Select(m => m.Instance).ToArray();

    #endregion
}
