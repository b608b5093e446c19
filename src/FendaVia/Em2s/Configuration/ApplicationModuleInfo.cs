/*
 * Carries a name given at construction and never changed afterwards.
 */
namespace FendaVia.Em2s.Configuration;

public class ApplicationModuleInfo
{
    public ApplicationModuleInfo(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
