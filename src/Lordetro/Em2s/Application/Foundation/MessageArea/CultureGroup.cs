/*
 * Pairs a group name with the culture used for the connections placed in that group.
 */
using System.Globalization;

namespace Lordetro.Em2s.Application.Foundation.MessageArea;

public class CultureGroup
{
	public CultureGroup(string name, CultureInfo culture)
	{
		this.Name = name;
		this.Culture = culture;
	}

	public string Name { get; init; }
	public CultureInfo Culture { get; init; }
}
