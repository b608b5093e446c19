/*
 * Holds the criteria stores apply to pick objects; one criteria nests another under References,
 * and IsNotFilled and Check both walk that nesting.
 */
namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Selects objects by identifier, type, property values, a referenced object, or the objects that
/// reference those matching <see cref="References"/>; empty parts select everything.
/// </summary>
public class ObjectCriteria
{
    /// <summary>
    /// Stays null until References is read or set, so an untouched nesting costs nothing to check.
    /// </summary>
    private ObjectCriteria? references;

    public ICollection<Guid> ObjectIds { get; } = new List<Guid>();

    public List<Type> Types { get; } = new();

    public ICollection<ObjectPropertyCriteria> Properties { get; } = new List<ObjectPropertyCriteria>();

    public Guid? ReferenceId { get; set; }

    public ObjectCriteria References
    {
        // A read creates an empty criteria and keeps it; an empty one still counts as not filled.
        get => references ??= new ObjectCriteria();
        set => references = value;
    }

    public bool IsNotFilled()
    {
        return ObjectIds.Count == 0 && Types.Count == 0 && Properties.Count == 0 && ReferenceId is null
            && (references is null || references.IsNotFilled());
    }

    public void Check(string paramName)
    {
        // ObjectIds holds Guids, which are never null, so only types and properties can fail;
        // boxing joins all three into one pass.
        ValidationHelper.AllItemsAreNotNull(ObjectIds.Cast<object>().Concat(Types).Concat(Properties), paramName);

        if (Properties.Any(p => string.IsNullOrWhiteSpace(p.Name)))
        {
            throw new ArgumentException("A property criteria must name the property.", paramName);
        }

        references?.Check(paramName);
    }
}

public class ObjectPropertyCriteria
{
    public ObjectPropertyCriteria(string name, object? value, ObjectPropertyOperatorCriteria @operator = ObjectPropertyOperatorCriteria.Equals)
    {
        Name = name;
        Value = value;
        Operator = @operator;
    }

    public string Name { get; }

    public object? Value { get; }

    public ObjectPropertyOperatorCriteria Operator { get; }
}

public enum ObjectPropertyOperatorCriteria
{
    Equals,
    Contains
}
