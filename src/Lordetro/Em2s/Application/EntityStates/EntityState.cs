namespace Lordetro.Em2s.Application.EntityStates;

/// <summary>
/// The value of one property of an entity in a simulation.
/// </summary>
public record EntityState(EntityProperty Property, object? Value);

/// <summary>
/// A property of an entity whose state is kept.
/// </summary>
public record EntityProperty(string Name);
