/*
 * Defines a query for user-defined profiles by id and the profile shape it returns: id, display
 * name and permission names. Every member defaults to empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

public class UserDefinedProfileQuery
{
    public IReadOnlyCollection<string> Ids { get; init; } = Array.Empty<string>();
}

public class UserDefinedProfile
{
    public string Id { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public IReadOnlyCollection<string> Permissions { get; init; } = Array.Empty<string>();
}
