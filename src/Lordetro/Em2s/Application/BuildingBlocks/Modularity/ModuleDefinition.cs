namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

/// <summary>
/// An enabled module: its name and the <see cref="ModuleBase"/> type its assembly declares.
/// </summary>
public class ModuleDefinition(string name, Type moduleType)
{
    public string Name { get; } = name;

    public Type ModuleType { get; } = moduleType;
}
