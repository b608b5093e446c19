/*
 * Wraps string.Format with an explicit culture, so numbers and dates follow the current culture,
 * the current UI culture or the culture the operating system was installed with.
 */
using System.Globalization;

namespace FendaVia.Em2s;

public static class StringHelper
{
    public static string FormatCurrentCulture(string format, params object?[] args)
    {
        return string.Format(CultureInfo.CurrentCulture, format, args);
    }

    public static string FormatCurrentUICulture(string format, params object?[] args)
    {
        return string.Format(CultureInfo.CurrentUICulture, format, args);
    }

    public static string FormatInstalledUICulture(string format, params object?[] args)
    {
        return string.Format(CultureInfo.InstalledUICulture, format, args);
    }
}
