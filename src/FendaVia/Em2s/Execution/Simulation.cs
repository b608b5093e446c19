namespace FendaVia.Em2s.Execution;

/// <summary>
/// A run of the entities of one configuration version.
/// </summary>
public class Simulation
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public int VersionId { get; set; }
}
