using System;

namespace Lordetro.Em2s.Application.Foundation.Modularity;
//<summary>
//Exception when module assembly is duplicated
//</summary>
public class DuplicateModuleAssemblyException : Exception
{
	/// <summary>
	/// Exception when module assembly is duplicated
	/// </summary>
	public DuplicateModuleAssemblyException(string assemblyName) : base($"The assembly : {assemblyName} was defined in more than one manifest file. Please check your manifests.")
	{

	}

	/// <summary>
	/// Private, so outside code must use the public constructor and pass an assembly name.
	/// </summary>
	private DuplicateModuleAssemblyException()
	{ }

	/// <summary>
	/// Also private: no custom message or inner exception from outside.
	/// </summary>
	private DuplicateModuleAssemblyException(string message, Exception innerException) : base(message, innerException)
	{ }
}
