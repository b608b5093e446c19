/*
 * Exception raised when a module manifest is judged invalid, with the usual constructors passing
 * message and inner exception to Exception.
 */
using System;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

public class InvalidModuleManifestException : Exception
{
    public InvalidModuleManifestException()
    {
    }

    public InvalidModuleManifestException(string message)
        : base(message)
    {
    }

    public InvalidModuleManifestException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
