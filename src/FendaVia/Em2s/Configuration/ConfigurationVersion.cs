/*
 * A configuration version's record; a version is open while its EndDate is null, and only the open
 * one accepts writes.
 */
namespace FendaVia.Em2s.Configuration;

public class ConfigurationVersion
{
    public ConfigurationVersion(string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        Name = name;
    }

    public ConfigurationVersion(string name, DateTime startDate)
        : this(name)
    {
        StartDate = startDate;
    }

    /// <summary>
    /// Written back from the database when the version is created.
    /// </summary>
    public int Id { get; set; }

    public string Name { get; set; }

    public string? Description { get; set; }

    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? LastValidationTime { get; set; }
}
