namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Settings of the Em2s bus, passed to the action given to Em2sRuntimeOptions.AddEm2sBus.
/// </summary>
public class Em2sEventBusOptions
{
}
