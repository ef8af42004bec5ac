// Stand-in for the outside library Autodesk.Extensions: strings and event ids carried by enum members' attributes.
using System;
using System.Reflection;

namespace Autodesk.Extensions
{
    /// <summary>
    /// An attribute that gives an enum member a string of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class EnumStringAttribute : Attribute
    {
        protected EnumStringAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EventIdAttribute : EnumStringAttribute
    {
        public EventIdAttribute(int id, string name) : base(name)
        {
            Id = id;
        }

        public int Id { get; }
    }

    public static class Enum<T> where T : struct, Enum
    {
        /// <summary>
        /// The string of the member's <typeparamref name="TAttribute"/>; the member's name when it has none.
        /// </summary>
        public static string ToString<TAttribute>(T value) where TAttribute : EnumStringAttribute
        {
            return GetAttribute<TAttribute>(value)?.Value ?? value.ToString();
        }

        internal static TAttribute GetAttribute<TAttribute>(T value) where TAttribute : Attribute
        {
            var field = typeof(T).GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<TAttribute>();
        }
    }

    public static class EventIdEnum<T> where T : struct, Enum
    {
        /// <summary>
        /// The attribute's id plus the member's value, so that members sharing a base id stay apart.
        /// </summary>
        public static int GetId(T value)
        {
            return (Enum<T>.GetAttribute<EventIdAttribute>(value)?.Id ?? 0) + Convert.ToInt32(value);
        }

        public static string GetName(T value)
        {
            return Enum<T>.ToString<EventIdAttribute>(value);
        }
    }
}
