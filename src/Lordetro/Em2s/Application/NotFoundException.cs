namespace Lordetro.Em2s.Application;

/// <summary>
/// The object asked for does not exist.
/// </summary>
public class NotFoundException : Exception
{
    public NotFoundException()
    {
    }
}
