/*
 * Holds one audit entry: the time, the user, category and action keys, and parameters. The string
 * and array defaults keep unset members non-null.
 */
using System;

namespace Lordetro.Em2s.Application.Foundation.Audit;

public class AuditLogModel
{
    public DateTime LogTime { get; init; }
    public string User { get; init; } = string.Empty;
    public string CategoryKey { get; init; } = string.Empty;
    public string ActionKey { get; init; } = string.Empty;
    public object[] Parameters { get; init; } = Array.Empty<object>();
}
