/*
 * Lists the runtime modes, where MinimalProcessing is another name for Minimal and shares its
 * value.
 */
namespace FendaVia.Em2s.Runtime;

public enum RuntimeMode
{
    Normal,
    Minimal,

    MinimalProcessing = Minimal
}
