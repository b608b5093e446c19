/*
 * Defines an exception type whose three constructors pass an optional message and inner exception
 * straight to the base Exception class.
 */
using System;

namespace FendaVia.Em2s.Runtime.VersionScope;

public class TransientServiceInjectionException : Exception
{
    public TransientServiceInjectionException()
    {
    }

    public TransientServiceInjectionException(string message)
        : base(message)
    {
    }

    public TransientServiceInjectionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

}
