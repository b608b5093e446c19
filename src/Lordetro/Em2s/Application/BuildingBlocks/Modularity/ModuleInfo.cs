namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

/// <summary>
/// A module the settings enable, known by its name only.
/// </summary>
public record ModuleInfo(string Name)
{
    public override string ToString() => Name;
}
