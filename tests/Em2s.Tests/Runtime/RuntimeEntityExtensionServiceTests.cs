/*
 * Checks how RuntimeEntityExtensionService merges attached registrations for an entity type across
 * calls. Attached entities and scalar time series are appended, and a property type registered
 * twice is kept once. A tag already used for the same entity type in the same kind of registration
 * is refused, as is a property type that is not an attached property.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;

namespace Em2s.Tests.Runtime;

public class RuntimeEntityExtensionServiceTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so every test starts with an empty
    /// service.
    /// </summary>
    private readonly RuntimeEntityExtensionService service = new();

    [Fact]
    public void RegistrationsOfSeveralCallsAreMerged()
    {
        service.RegisterAttachedEntities(new AttachedEntityRegistrations { [typeof(Entity)] = [new() { Tag = "a" }] });
        service.RegisterAttachedEntities(new AttachedEntityRegistrations { [typeof(Entity)] = [new() { Tag = "b" }] });
        service.RegisterAttachedProperties(new AttachedPropertyRegistrations { [typeof(Entity)] = [typeof(Property)] });
        // The same property type registered a second time still leaves a single entry, as the
        // assertion below shows.
        service.RegisterAttachedProperties(new AttachedPropertyRegistrations { [typeof(Entity)] = [typeof(Property)] });
        service.RegisterAttachedScalarTimeSeries(new AttachedScalarTimeSeriesRegistrations { [typeof(Entity)] = [new() { Tag = "a" }] });

        Assert.Equal(["a", "b"], service.AttachedEntitiesRegistrationsInternal[typeof(Entity)].Select(r => r.Tag));
        Assert.Equal([typeof(Property)], service.AttachedPropertiesRegistrationsInternal[typeof(Entity)]);
        Assert.Single(service.AttachedScalarTimeSeriesRegistrationsInternal[typeof(Entity)]);
    }

    [Fact]
    public void DuplicateTagsAndNonAttachedPropertyTypesAreRefused()
    {
        service.RegisterAttachedEntities(new AttachedEntityRegistrations { [typeof(Entity)] = [new() { Tag = "a" }] });
        // Tag a is accepted here for a scalar time series although an attached entity already uses
        // it, so tags clash only within one kind of registration.
        service.RegisterAttachedScalarTimeSeries(new AttachedScalarTimeSeriesRegistrations { [typeof(Entity)] = [new() { Tag = "a" }] });

        Assert.Throws<InvalidOperationException>(() =>
            service.RegisterAttachedEntities(new AttachedEntityRegistrations { [typeof(Entity)] = [new() { Tag = "a" }] }));
        Assert.Throws<InvalidOperationException>(() =>
            service.RegisterAttachedScalarTimeSeries(new AttachedScalarTimeSeriesRegistrations { [typeof(Entity)] = [new() { Tag = "a" }] }));
        // string does not derive from AttachedProperty, so it is refused.
        Assert.Throws<InvalidOperationException>(() =>
            service.RegisterAttachedProperties(new AttachedPropertyRegistrations { [typeof(Entity)] = [typeof(string)] }));
    }

    private sealed class Entity : EntityBase;

    private sealed class Property : AttachedProperty;
}
