/*
 * Exception naming modules that could not be resolved; one constructor builds its message from the
 * modules themselves.
 */
using System;
using System.Collections.Generic;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

public class UnknownModulesException : Exception
{
    public UnknownModulesException()
    {
    }

    /// <summary>
    /// Joins each module's string form with commas, so two modules give "Unknown module(s): "
    /// followed by both; an empty sequence leaves only the prefix.
    /// </summary>
    public UnknownModulesException(IEnumerable<ModuleInfo> unknownModules)
        : base("Unknown module(s): " + string.Join(",", unknownModules))
    {
    }

    public UnknownModulesException(string message)
        : base(message)
    {
    }

    public UnknownModulesException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
