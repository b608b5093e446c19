/*
 * Argument guards that throw ArgumentNullException, ArgumentException or
 * ArgumentOutOfRangeException with the given parameter name, and otherwise return without effect.
 * Several are extension methods, so they can be called on the value itself, and some build on
 * others, such as IsFalse on IsTrue.
 */
using System.Collections;

namespace FendaVia.Em2s;

public static class ValidationHelper
{
    public static void IsNotNull(this object? value, string? paramName = null)
    {
        if (value is null)
        {
            throw new ArgumentNullException(paramName);
        }
    }

    public static void IsNotNullOrWhiteSpace(this string? value, string? paramName = null)
    {
        // Null throws ArgumentNullException before the blank check, so a caller can tell null
        // apart from "" or "  ", which throw ArgumentException.
        IsNotNull(value, paramName);

        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("The value cannot be empty or white space.", paramName);
        }
    }

    public static void IsTrue(bool condition, string? paramName = null)
    {
        if (!condition)
        {
            throw new ArgumentException("The condition must be true.", paramName);
        }
    }

    public static void IsFalse(bool condition, string? paramName = null)
    {
        IsTrue(!condition, paramName);
    }

    public static void AllItemsAreNotNull(IEnumerable? items, string? paramName = null)
    {
        IsNotNull(items, paramName);

        // Cast<object?> lets LINQ run over a non-generic sequence. Any stops at the first null,
        // and an empty collection passes. The sequence is enumerated here, on top of any
        // enumeration the caller does later.
        if (items!.Cast<object?>().Any(item => item is null))
        {
            throw new ArgumentException("The collection cannot contain null items.", paramName);
        }
    }

    /// <summary>
    /// A null value is accepted: only a given value must lie within the bounds.
    /// </summary>
    public static void IsBetween(decimal? value, decimal minimum, decimal maximum, string? paramName = null)
    {
        // Lifted comparisons with null are false, which is why null passes. The bounds are
        // inclusive: with 0 and 5, the value 5 passes and 5.01 throws.
        if (value < minimum || value > maximum)
        {
            throw new ArgumentOutOfRangeException(paramName, value, $"The value must be between {minimum} and {maximum}.");
        }
    }

    public static void IsNotZero(Guid value, string? paramName = null)
    {
        if (value == Guid.Empty)
        {
            throw new ArgumentException("The identifier cannot be empty.", paramName);
        }
    }

    public static void IsValidId(this Guid id, string? paramName = null)
    {
        IsNotZero(id, paramName);
    }

    /// <summary>
    /// Passes when either time is missing.
    /// </summary>
    public static void IsAfter(this DateTime? time, DateTime? other, string? paramName = null)
    {
        // Lifted <= is false when either side is null. Equal times throw, because the time must be
        // strictly later.
        if (time <= other)
        {
            throw new ArgumentException($"The time must be after {other}.", paramName);
        }
    }

    public static void IsValidId(int id, string? paramName = null)
    {
        // Zero and negative values throw, so 1 is the smallest valid id.
        if (id <= 0)
        {
            throw new ArgumentOutOfRangeException(paramName, id, "The identifier must be greater than zero.");
        }
    }

    public static void IsGreaterThan<T>(T value, T minimum, string? paramName = null) where T : IComparable<T>
    {
        // A CompareTo result of zero fails as well: IsGreaterThan(3, 3) throws, and
        // IsGreaterThan(4, 3) passes.
        if (value.CompareTo(minimum) <= 0)
        {
            throw new ArgumentOutOfRangeException(paramName, value, $"The value must be greater than {minimum}.");
        }
    }
}
