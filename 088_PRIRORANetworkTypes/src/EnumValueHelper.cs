using System;
using System.Collections.Concurrent;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Display names of the members of one enum type, looked up once per member.
    /// </summary>
    public static class EnumValueHelper<TEnum> where TEnum : struct, Enum
    {
        private static readonly ConcurrentDictionary<TEnum, string> s_displayNames = new ConcurrentDictionary<TEnum, string>();
        private static readonly ConcurrentDictionary<TEnum, string> s_shortDisplayNames = new ConcurrentDictionary<TEnum, string>();

        /// <summary>
        /// The member's Description, or its name when it has none.
        /// </summary>
        public static string GetEnumValueDisplayName(TEnum value)
        {
            return s_displayNames.GetOrAdd(value, v => v.ToDescription());
        }

        /// <summary>
        /// The member's ShortDescription, or its display name when it has none.
        /// </summary>
        public static string GetEnumValueShortDisplayName(TEnum value)
        {
            return s_shortDisplayNames.GetOrAdd(value, v => v.ToShortDescription(true));
        }
    }
}
