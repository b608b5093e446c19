using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s;

/// <summary>
/// A scalar time series attached to an entity under a tag.
/// </summary>
public sealed record AttachedScalarTimeSeriesMapping(ScalarTimeSeries TimeSeries, string Tag);

public static class AttachedScalarTimeSeriesExtensions
{
    /// <summary>
    /// For each tag under which scalar series are attached to the entity's type, the series of the
    /// store placed under the entity and carrying that tag.
    /// </summary>
    public static IEnumerable<AttachedScalarTimeSeriesMapping> GetAttachedScalarTimeSeriesMappings(this EntityBase entity, IEntityStore entityStore)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));
        ValidationHelper.IsNotNull(entityStore, nameof(entityStore));

        var tags = entityStore.GetService<IEntityExtensionService>().GetAttachedScalarTimeSeriesTags(entity.GetType()).ToList();

        if (tags.Count == 0)
        {
            return [];
        }

        var children = entityStore.GetEntities(typeof(ScalarTimeSeries)).OfType<ScalarTimeSeries>()
            .Where(series => series.Parent?.Id == entity.Id)
            .ToList();

        return tags.SelectMany(tag => children.Where(series => series.Tags.Contains(tag))
            .Select(series => new AttachedScalarTimeSeriesMapping(series, tag)))
            .ToList();
    }
}
