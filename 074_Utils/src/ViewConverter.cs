using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class ViewConverter
    {
        /// <summary>Gets the enum values.</summary>
        /// <typeparam name="T0">The enum type.</typeparam>
        /// <returns>The enum values.</returns>
        /// <exception cref="System.ArgumentException">Type '{type}' is not a valid enum.</exception>
        public static IEnumerable<T0> ReplaceCondition<T0>() where T0 : struct
        {
            Type type = typeof(T0);
            if (!type.IsEnum)
            {
                // T0 is only constrained to struct, so the enum check happens at run time.
                throw new ArgumentException("Type " + type + " is not a valid enum.");
            }

            return Enum.GetValues(type).Cast<T0>();
        }

        /// <summary>Gets the enum description.</summary>
        /// <param name="value">The enum value.</param>
        /// <returns>The enum description.</returns>
        public static string ChangeCondition(this Enum value)
        {
            // The value must be a single named member. A combined flags value or an undefined
            // number has no matching field, and GetField returns null; its text is returned.
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            var DescriptionAttributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // The first Description attribute wins. Without one, the member name is used.
            return DescriptionAttributes.Length == 0 ? value.ToString() : DescriptionAttributes.First().Description;
        }

        /// <summary>Matches a string to an enum value.</summary>
        /// <typeparam name="T0">The enum type.</typeparam>
        /// <param name="value">The string value.</param>
        /// <param name="value2">The matching enum value.</param>
        /// <returns>A value indicating whether the value was matched or not.</returns>
        public static bool SaveStore<T0>(this string value, out T0 value2) where T0 : struct
        {
            // Case-sensitive exact match against each member's description, or its name when it
            // has none.
            T0[] values = ReplaceCondition<T0>().Where(tc => string.Equals(value, FileScope<T0>.ReplaceCondition(tc))).ToArray();

            // No match, or more than one, gives false and default(T0).
            bool matched = values.Length == 1;

            value2 = matched ? values.First() : default(T0);

            return matched;
        }
    }
}
