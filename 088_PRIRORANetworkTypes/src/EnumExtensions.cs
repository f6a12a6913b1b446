using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Labels of enum members, read from their Description and ShortDescription attributes, and
    /// the way back from a name to a member.
    /// </summary>
    public static partial class EnumExtensions
    {
        /// <summary>
        /// Every declared member of the enum TEnum, in the order of their values.
        /// </summary>
        public static TEnum[] GetEnumEntries<TEnum>() where TEnum : struct
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToArray();
        }

        /// <summary>
        /// The member's Description, or its name when it has none (or is no declared member).
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>(false);
            return attribute != null ? attribute.Description : value.ToString();
        }

        /// <summary>
        /// The member's ShortDescription. Without one: its Description when fallBackToDescription
        /// is set, else its name.
        /// </summary>
        public static string ToShortDescription(this Enum value, bool fallBackToDescription = false)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<ShortDescriptionAttribute>(false);
            if (attribute != null)
                return attribute.ShortDescription;
            return fallBackToDescription ? value.ToDescription() : value.ToString();
        }

        /// <summary>
        /// The member named name, or, failing a name, the member whose Description it is. True only
        /// when exactly one member matches; enumValue is then that member, else the default.
        /// </summary>
        public static bool TryGetEnumValue<TEnum>(this string name, out TEnum enumValue) where TEnum : struct, Enum
        {
            enumValue = default(TEnum);
            if (name == null)
                return false;

            var fields = typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static);
            var matches = fields.Where(field => field.Name == name).ToArray();
            if (matches.Length == 0)
                matches = fields.Where(field => field.GetCustomAttribute<DescriptionAttribute>(false)?.Description == name).ToArray();
            if (matches.Length != 1)
                return false;

            enumValue = (TEnum)matches[0].GetValue(null);
            return true;
        }
    }
}
