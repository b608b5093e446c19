using System.Linq.Expressions;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Collects the errors an entity finds in itself when its version is validated.
/// </summary>
public interface IConfigurationVersionObjectValidationContext
{
    void AddPropertyError<T>(Expression<Func<T>> property, string message);

    void AddError(string message);
}
