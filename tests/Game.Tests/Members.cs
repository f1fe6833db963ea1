using System;
using System.Reflection;

namespace Game.Tests
{
    /// <summary>Sets a field or property the game's data would hold, as the inspector or the
    /// balance data does.</summary>
    internal static class Members
    {
        internal static T Set<T>(T target, string member, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(member, flags | BindingFlags.DeclaredOnly);
                var property = type.GetProperty(member, flags | BindingFlags.DeclaredOnly);
                if (field != null) { field.SetValue(target, value); return target; }
                if (property != null) { property.SetValue(target, value); return target; }
            }
            throw new MissingMemberException(member);
        }
    }
}
