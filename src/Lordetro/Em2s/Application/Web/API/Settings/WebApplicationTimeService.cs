using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Web.API.Settings;

/// <summary>
/// The times shown to the web application's users, in the site's time zone.
/// </summary>
public class WebApplicationTimeService(ITimeService timeService)
{
    public DateTime ConvertToWebApplicationTime(DateTime utcTime)
    {
        return timeService.ConvertTimeToLocal(utcTime);
    }
}
