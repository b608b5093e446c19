/*
 * Identifies the running application by a numeric id and a name.
 */
namespace FendaVia.Em2s.Runtime.Configuration;

public interface IRuntimeApplicationInformation
{
    int ApplicationId { get; }

    string ApplicationName { get; }
}
