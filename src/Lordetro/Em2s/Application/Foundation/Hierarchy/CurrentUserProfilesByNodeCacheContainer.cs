/*
 * Keeps the per-request profile cache builder in a static AsyncLocal holder, so each async flow
 * sees the builder set for it. The middleware sets it before the rest of the pipeline runs and
 * clears it afterwards.
 */
using System.Threading;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class CurrentUserProfilesByNodeCacheContainer
{
    internal sealed class CurrentUserProfileByNodeIdCacheHolder
    {
        public CurrentUserProfilesByNodeIdCacheLazyBuilder LazyCacheBuilder { get; set; }
    }

    private static readonly AsyncLocal<CurrentUserProfileByNodeIdCacheHolder> Holder = new();

    public CurrentUserProfilesByNodeCache Current => CurrentBuilder?.Instance;

    internal CurrentUserProfilesByNodeIdCacheLazyBuilder CurrentBuilder
    {
        get => Holder.Value?.LazyCacheBuilder;
        set
        {
            // Nulling the field of the existing holder, rather than only replacing it, reaches
            // every async flow that copied this holder reference.
            var holder = Holder.Value;
            if (holder is not null)
            {
                holder.LazyCacheBuilder = null;
            }

            if (value is not null)
            {
                Holder.Value = new CurrentUserProfileByNodeIdCacheHolder
                {
                    LazyCacheBuilder = value
                };
            }
        }
    }
}
