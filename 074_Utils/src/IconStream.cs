/*
 * Maps enum members to display text and back. LoadCommand lists an enum's values, CleanEditor and
 * ProjectEventArgs<T>.LoadCommand give a member's first DescriptionAttribute text or else its
 * name, and PublishProject searches all values for one whose text equals a given string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace PRIRORA.UtilsLib
{
    public static class IconStream
    {
        public static IEnumerable<T> LoadCommand<T>() where T : struct
        {
            Type x = typeof(T);
            // The struct constraint cannot require an enum, so the check happens at run time.
            if (!x.IsEnum)
            {
                throw new ArgumentException("Type " + x + " is not a valid enum.");
            }
            return Enum.GetValues(x).Cast<T>();
        }

        /// <summary>
        /// Returns the first Description attribute or the member name. An undefined value such as a
        /// combined flag has no field, so its text is returned.
        /// </summary>
        public static string CleanEditor(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            DescriptionAttribute[] descriptions = (DescriptionAttribute[]) field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (!Enumerable.Any<DescriptionAttribute>(descriptions))
            {
                return value.ToString();
            }
            return descriptions.First<DescriptionAttribute>().Description;
        }

        public static bool PublishProject<T>(this string description, out T value) where T : struct
        {
            // Matching is ordinal and case-sensitive, and each value's text is looked up again on
            // every call.
            var items = IconStream.LoadCommand<T>().Where(i => string.Equals(description, ProjectEventArgs<T>.LoadCommand(i))).ToArray();
            // Succeeds only when exactly one value matches: no match, or two members sharing a
            // text, gives false and default(T).
            var result = items.Length == 1;
            value = result ? items.First() : default(T);
            return result;
        }
    }

    public static class ProjectEventArgs<T> where T : struct
    {
        /// <summary>
        /// Same lookup as CleanEditor, but it takes a T rather than an Enum; an undefined value
        /// falls back to its ToString text.
        /// </summary>
        public static string LoadCommand(T value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            DescriptionAttribute[] descriptions = (DescriptionAttribute[]) field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (!descriptions.Any<DescriptionAttribute>())
            {
                return value.ToString();
            }
            return descriptions.First<DescriptionAttribute>().Description;
        }
    }
}
