/*
 * Whether configuration repositories read versions from the in-memory cache.
 */
namespace FendaVia.Em2s;

public class CacheOptions
{
    public bool EnableCache { get; set; }
}
