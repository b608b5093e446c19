namespace FendaVia.Em2s;

/// <summary>
/// Marks a parameter the method checks against null, for code analysis.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ValidatedNotNullAttribute : Attribute
{
}
