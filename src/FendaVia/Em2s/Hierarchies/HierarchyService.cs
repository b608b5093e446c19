using System.Collections.Concurrent;
using FendaVia.Em2s.Runtime.VersionScope;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// The platform's hierarchies: each is built by the builder registered under its name, from the
/// entities of the current configuration version, once per version; views are applied to the
/// tree kept for the version.
/// </summary>
internal sealed class HierarchyService : IHierarchyService
{
    private static readonly IHierarchyBuilderContext BuilderContext = new HierarchyBuilderContext();

    private readonly IServiceProvider serviceProvider;
    private readonly IReadOnlyList<HierarchyBuilderRegistration> registrations;
    private readonly IRuntimeCurrentVersionManager currentVersionManager;
    private readonly ConcurrentDictionary<string, IHierarchyBuilder> builders = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, HierarchyDefinition> definitions = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<(string Name, int Version), Lazy<HierarchyNodeView>> trees = new();

    public HierarchyService(IServiceProvider serviceProvider, IEnumerable<HierarchyBuilderRegistration> registrations, IRuntimeCurrentVersionManager currentVersionManager)
    {
        this.serviceProvider = serviceProvider;
        this.registrations = registrations.ToList();
        this.currentVersionManager = currentVersionManager;
    }

    /// <summary>
    /// Fails with InvalidOperationException when no builder is registered under the name.
    /// </summary>
    public HierarchyDefinition GetDefinition(string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        return definitions.GetOrAdd(name, _ =>
        {
            var builder = CreateBuilder(name);
            var embeddedViewType = builder.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHierarchyViewWithDefaultView<>))
                ?.GetGenericArguments()[0];

            return new HierarchyDefinition(builder is INamedHierarchyBuilder named ? named.Name : name, embeddedViewType);
        });
    }

    public HierarchyNodeView? GetNode(HierarchyDefinition definition, Guid id, IHierarchyView? view = null)
    {
        var root = GetTree(definition);

        return (view is null ? root : view.Filter(root))?.Find(id);
    }

    /// <summary>
    /// A view showing nothing gives an empty default root.
    /// </summary>
    public HierarchyNodeView GetRootNode(HierarchyDefinition definition, IHierarchyView? view = null)
    {
        var root = GetTree(definition);

        if (view is null)
        {
            return root;
        }

        return view.Filter(root) ?? HierarchyNodeView.CreateFrom(Array.Empty<HierarchyNode>().CreateDefaultRootNode());
    }

    /// <summary>
    /// The builder replaces any registered under the name, and the trees it built.
    /// </summary>
    public void Register(string name, IHierarchyBuilder builder)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
        ValidationHelper.IsNotNull(builder, nameof(builder));

        builders[name] = builder;
        definitions.TryRemove(name, out _);

        foreach (var key in trees.Keys.Where(key => string.Equals(key.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            trees.TryRemove(key, out _);
        }
    }

    public HierarchyPath GetEntityPath(HierarchyDefinition definition, Guid entityId, IHierarchyView? view = null)
    {
        return GetNode(definition, entityId, view)?.GetAncestors() ?? new HierarchyPath([]);
    }

    /// <summary>
    /// The tree of the current version, built on first request; trees of other versions are
    /// dropped then. A failed build is not kept, so the next request builds again.
    /// </summary>
    private HierarchyNodeView GetTree(HierarchyDefinition definition)
    {
        ValidationHelper.IsNotNull(definition, nameof(definition));

        var version = currentVersionManager.GetCurrentVersion()
            ?? throw new InvalidOperationException("No configuration version is current.");

        var tree = trees.GetOrAdd((definition.Name, version), key => new Lazy<HierarchyNodeView>(
            () => HierarchyNodeView.CreateFrom(CreateBuilder(key.Name).Build(BuilderContext)),
            LazyThreadSafetyMode.PublicationOnly));

        foreach (var key in trees.Keys.Where(key => key.Version != version))
        {
            trees.TryRemove(key, out _);
        }

        return tree.Value;
    }

    /// <summary>
    /// A builder given to <see cref="Register"/>, else a new instance of the registered builder
    /// type with that name, so that it reads the entity store of the current version.
    /// </summary>
    private IHierarchyBuilder CreateBuilder(string name)
    {
        if (builders.TryGetValue(name, out var builder))
        {
            return builder;
        }

        foreach (var registration in registrations)
        {
            var named = (INamedHierarchyBuilder)serviceProvider.GetRequiredService(registration.BuilderType);

            if (string.Equals(named.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return named;
            }
        }

        throw new InvalidOperationException($"No hierarchy builder is registered under the name '{name}'.");
    }

    private sealed class HierarchyBuilderContext : IHierarchyBuilderContext
    {
    }
}
