namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Lists the modules the program runs, for the licence check.
/// </summary>
public interface IModuleService
{
    IEnumerable<ModuleDescription> GetModules();
}

public record ModuleDescription(string Name, bool IgnoreLicenseCheck);
