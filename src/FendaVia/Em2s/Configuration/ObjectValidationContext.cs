/*
 * Gathers the validation errors of one object: messages found beforehand become errors in the
 * constructor, then the object adds its own; every entry here is of type Error.
 */
using System.Linq.Expressions;

namespace FendaVia.Em2s.Configuration;

internal sealed class ObjectValidationContext : IConfigurationVersionObjectValidationContext
{
    public ObjectValidationContext(IEnumerable<string?> errorMessages)
    {
        Errors = errorMessages.Select(message => new ObjectValidationError(ObjectValidationErrorType.Error, message)).ToList();
    }

    public List<ObjectValidationError> Errors { get; }

    /// <summary>
    /// The error has no field for the property, so its name leads the message.
    /// </summary>
    public void AddPropertyError<T>(Expression<Func<T>> property, string message)
    {
        ValidationHelper.IsNotNull(property, nameof(property));

        // For () => Speed the body is a member access, giving "Speed: message"; other expressions
        // fall back to their text.
        string name = property.Body is MemberExpression member ? member.Member.Name : property.Body.ToString();

        Errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, $"{name}: {message}"));
    }

    public void AddError(string message)
    {
        Errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, message));
    }
}
