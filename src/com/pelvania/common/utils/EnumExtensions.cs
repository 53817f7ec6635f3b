using System;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Flag helpers for enums such as TMPro.FontStyles: test, set and clear a flag.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>True when every bit of _value is set.</summary>
        public static bool Has<T>(this Enum _type, T _value)
        {
            long value = Convert.ToInt64(_value);
            return (Convert.ToInt64(_type) & value) == value;
        }

        /// <summary>The flags with _value set.</summary>
        public static T Add<T>(this Enum _type, T _value)
        {
            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(_type) | Convert.ToInt64(_value));
        }

        /// <summary>The flags with _value cleared.</summary>
        public static T Remove<T>(this Enum _type, T _value)
        {
            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(_type) & ~Convert.ToInt64(_value));
        }
    }
}
