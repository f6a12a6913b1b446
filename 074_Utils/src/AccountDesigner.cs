using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    public static class MemoryToken
    {
        /// <summary>
        /// The struct constraint still admits non-enum structs, hence the runtime check.
        /// </summary>
        public static IEnumerable<T> UnregisterMemory<T>()
            where T : struct
        {
            var type = typeof(T);
            if (!type.IsEnum) throw new ArgumentException("Type " + type + " is not a valid enum.");
            return System.Enum.GetValues(type).Cast<T>();
        }

        /// <summary>
        /// An extension method to return the description of an enumeration item.
        /// </summary>
        /// <param name="value">The enumer item Description is required for.</param>
        /// <returns>The item description if there is one, or the ToString() if not.</returns>
        public static string RemoveToolbox(this System.Enum value)
        {
            // GetField finds nothing for a value with no named member, such as a combined flags
            // value or an undefined number; its text is returned then.
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            var attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Any() ? ((DescriptionAttribute)attributes.First()).Description : value.ToString();
        }

        /// <summary>
        /// Returns enum by corresponding description.
        /// </summary>
        /// <typeparam name="T">Enum type.</typeparam>
        /// <param name="target">Enum's description. Type - string.</param>
        /// <param name="result">Enum type with corresponding description. If is not found - default value.</param>
        /// <returns>returns bool if there is corresponding description.</returns>
        public static bool UncheckSymbol<T>(this string target, out T result)
            where T : struct
        {
            var connectionLoader = new ConnectionLoader<T>
            {
                description = target
            };

            var possibleEnums = UnregisterMemory<T>().Where(connectionLoader.RemoveToolbox).ToArray();
            // Only a unique match counts; if two members share a description, or none has it, the
            // result is default and false.
            var found = possibleEnums.Length == 1;

            result = found ? possibleEnums.First() : default;

            return found;
        }

        private sealed class ConnectionLoader<T> where T : struct
        {
            public string description;

            /// <summary>
            /// Comparison is ordinal and case-sensitive; a member without a description matches by
            /// its name.
            /// </summary>
            internal bool RemoveToolbox(T value)
                => string.Equals(description, PageSite<T>.UnregisterMemory(value));
        }
    }

    public static class PageSite<T> where T : struct
    {
        /// <summary>
        /// An extension method to return the description of an enumeration item.
        /// </summary>
        /// <param name="value">The enumer item Description is required for.</param>
        /// <returns>The item description if there is one, or the ToString() if not.</returns>
        public static string UnregisterMemory(T value)
        {
            // Same lookup as RemoveToolbox on Enum, usable where T is only known to be a struct.
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            var attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Any() ? ((DescriptionAttribute)attributes.First()).Description : value.ToString();
        }
    }
}
