namespace FendaVia.Em2s;

/// <summary>
/// The site the program serves; its name is the one a licence is issued for.
/// </summary>
public class SiteApplication
{
    public SiteApplication(string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        Name = name;
    }

    public string Name { get; }
}
