/*
 * Holds the license and module check switches and a validation key; the setters are internal, so
 * only this assembly sets them.
 */
namespace FendaVia.Em2s.Runtime;

public class LicenseCheckOptions
{
    public bool LicenseCheckEnabled { get; internal set; }

    public bool ModulesCheckEnabled { get; internal set; }

    public string ValidationKey { get; internal set; } = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAElPYhf55chOmr3Lv4ncEgKka4TZB8mdc+Y/+xkABv4NVjoPLa03P4LWJearTnOCGYlz4G/7iJpa3Ub7tXMU/YYw==";
}
