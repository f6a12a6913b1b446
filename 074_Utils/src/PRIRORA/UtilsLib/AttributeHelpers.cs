using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Reads attributes by reflection: those of an object's type (or of a type or member passed
    /// itself), and those on the entries of an enum.
    /// </summary>
    public static class AttributeHelpers
    {
        /// <summary>
        /// The first <typeparamref name="TAttribute"/> on <paramref name="obj"/>, or null when it has
        /// none. A type or member passed in is read itself; any other object is read through its
        /// run-time type.
        /// </summary>
        public static TAttribute GetAttribute<TAttribute>(this object obj, bool inherit = false)
            where TAttribute : Attribute
        {
            return GetAttributes<TAttribute>(obj, inherit).FirstOrDefault();
        }

        /// <summary>
        /// Every <typeparamref name="TAttribute"/> (derived attribute types included) on
        /// <paramref name="obj"/>; empty when it has none.
        /// </summary>
        public static IEnumerable<TAttribute> GetAttributes<TAttribute>(this object obj, bool inherit)
            where TAttribute : Attribute
        {
            PriroraAssert.Assert(obj != null);

            var member = obj as MemberInfo ?? obj.GetType();
            return member.GetCustomAttributes(typeof(TAttribute), inherit).Cast<TAttribute>();
        }

        /// <summary>
        /// The value <paramref name="valueGetter"/> takes from the <typeparamref name="TAttribute"/> on
        /// <paramref name="obj"/>, inherited ones included; <paramref name="defaultValue"/> when there
        /// is none.
        /// </summary>
        public static TValue GetValueFromAttribute<TAttribute, TValue>(object obj, Func<TAttribute, TValue> valueGetter, TValue defaultValue)
            where TAttribute : Attribute
        {
            PriroraAssert.Assert(valueGetter != null);

            var attribute = GetAttribute<TAttribute>(obj, true);
            return attribute == null ? defaultValue : valueGetter(attribute);
        }

        /// <summary>
        /// Every entry of <typeparamref name="TEnum"/> with its <typeparamref name="TAttribute"/>, or
        /// null for an entry without one. Where several names share a value, the first declared
        /// name's attribute counts.
        /// </summary>
        public static Dictionary<TEnum, TAttribute> GetFromEnumEntries<TEnum, TAttribute>()
            where TEnum : struct
            where TAttribute : Attribute
        {
            return GetMultiFromEnumEntries<TEnum, TAttribute>()
                .ToDictionary(entry => entry.Key, entry => entry.Value == null ? null : entry.Value[0]);
        }

        /// <summary>
        /// Every entry of <typeparamref name="TEnum"/> with all its <typeparamref name="TAttribute"/>s
        /// in declaration order, or null for an entry without any.
        /// </summary>
        public static Dictionary<TEnum, TAttribute[]> GetMultiFromEnumEntries<TEnum, TAttribute>()
            where TEnum : struct
            where TAttribute : Attribute
        {
            PriroraAssert.Assert(typeof(TEnum).IsEnum);

            var result = new Dictionary<TEnum, TAttribute[]>();
            foreach (var field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var entry = (TEnum) field.GetValue(null);
                if (result.ContainsKey(entry))
                    continue;

                var attributes = field.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray();
                result.Add(entry, attributes.Length == 0 ? null : attributes);
            }

            return result;
        }
    }
}
