using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// A duration that must be longer than zero.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class PositiveTimeSpanAttribute : ValidationAttribute
{
    public PositiveTimeSpanAttribute()
        : base("The field {0} must be a positive duration.")
    {
    }

    public override bool IsValid(object? value)
    {
        return value is TimeSpan duration && duration > TimeSpan.Zero;
    }
}
