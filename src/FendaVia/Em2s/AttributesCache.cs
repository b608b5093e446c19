/*
 * Caches each attribute lookup by member, attribute type and inherit flag, so reflection runs once
 * per combination.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace FendaVia.Em2s;

/// <summary>
/// The attributes of members, read once per member.
/// </summary>
public static class AttributesCache
{
    private static readonly ConcurrentDictionary<(MemberInfo Member, Type AttributeType, bool Inherit), Attribute?> Attributes = new();

    public static TAttribute? Get<TAttribute>(MemberInfo member, bool inherit) where TAttribute : Attribute
    {
        ValidationHelper.IsNotNull(member, nameof(member));

        // A member without the attribute caches null as well, so a miss is not looked up again.
        return (TAttribute?)Attributes.GetOrAdd((member, typeof(TAttribute), inherit), key => key.Member.GetCustomAttribute(key.AttributeType, key.Inherit));
    }
}
