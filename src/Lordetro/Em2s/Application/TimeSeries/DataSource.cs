namespace Lordetro.Em2s.Application.TimeSeries;

/// <summary>
/// Where the values shown for a hierarchy node are read, addressed by an identifier.
/// </summary>
public abstract class DataSource
{
    protected DataSource(Guid identifier)
    {
        Identifier = identifier;
    }

    public Guid Identifier { get; internal set; }
}
