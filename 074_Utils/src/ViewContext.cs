using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Management;

namespace PRIRORA.UtilsLib
{
    public static class ViewContext
    {
        /// <summary>
        /// Converts an enum type to an IEnumerable of enum values
        /// </summary>
        /// <typeparam name="T">an enum type</typeparam>
        /// <returns>a lazily loaded collection of enum values</returns>
        public static IEnumerable<T> RemoveImage<T>() where T : struct
        {
            var enumType = typeof(T);
            // The struct constraint cannot require an enum, so it is checked at run time.
            if (!enumType.IsEnum)
                throw new ArgumentException("Type " + enumType + " is not a valid enum.");
            return Enum.GetValues(enumType).Cast<T>();
        }

        /// <summary>
        /// Gets the description string for an enum type, if available. Otherwise, uses the default ToString.
        /// </summary>
        /// <param name="value">an enum value</param>
        /// <returns>string description</returns>
        public static string CloneDevice(this System.Enum value)
        {
            // GetField by name returns null for a value that is not a named member, such as
            // combined flags or an undefined number, so ToString is used for it.
            var field = value.GetType().GetField(value.ToString());
            if (field == null)
                return value.ToString();
            var descAttribs = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (!descAttribs.Any())
                return value.ToString();
            return descAttribs.First().Description;
        }

        /// <summary>
        /// Converts a string to the Enum value it is describing
        /// </summary>
        /// <typeparam name="T">enum type to convert to</typeparam>
        /// <param name="value">string value</param>
        /// <param name="result">enum value matching description</param>
        /// <returns>true if successful</returns>
        public static bool SelectPartition<T>(this string value, out T result) where T : struct
        {
            // Matches by description, or by member name when no description exists, with a
            // case-sensitive comparison.
            var possibilities = RemoveImage<T>().Where(possibleResult => String.Equals(value, ComponentHelper<T>.RemoveImage(possibleResult))).ToArray();
            // A description shared by more than one member counts as no match, leaving result at
            // default(T).
            var isMatch = possibilities.Length == 1;
            result = isMatch ? possibilities.First() : default(T);
            return isMatch;
        }
    }

    public static class ComponentHelper<T> where T : struct
    {
        /// <summary>
        /// Gets the description string for an enum type, if available. Otherwise, uses the default ToString.
        /// </summary>
        /// <param name="value">an enum value</param>
        /// <returns>string description</returns>
        public static string RemoveImage(T value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field == null)
                return value.ToString();
            var descAttribs = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (!descAttribs.Any())
                return value.ToString();
            return descAttribs.First().Description;
        }
    }

}
