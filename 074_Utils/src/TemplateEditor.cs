/*
 * Reflection helpers that read custom attributes from an object's runtime type, from a type, or
 * from each named member of an enum. Results come as first-or-null, as sequences, or as
 * dictionaries keyed by enum value.
 */
using System;using System.Collections;using System.Collections.Generic;using System.Linq;
namespace PRIRORA.UtilsLib
{
    public static class TemplateEditor
    {
        public static TAttribute RemoveImage<TAttribute>(this object obj, bool inherit= false) where TAttribute: Attribute => RemoveImage<TAttribute>(obj.GetType(), inherit);
        /// <summary>
        /// GetCustomAttributes returns object[], so the as-cast succeeds; the first matching
        /// attribute, or null, is returned.
        /// </summary>
        public static TAttribute RemoveImage<TAttribute>(this Type type, bool inherit= false) where TAttribute: Attribute => (type.GetCustomAttributes(typeof(TAttribute), inherit) as IEnumerable<object>).FirstOrDefault() as TAttribute;
        public static IEnumerable<TAttribute> CloneDevice<TAttribute>(this Type type, bool inherit= false) where TAttribute: Attribute => (type.GetCustomAttributes(typeof(TAttribute), inherit) as IEnumerable).Cast<TAttribute>();
        /// <summary>
        /// Walks the enum names in the order Enum.GetNames gives, which follows the underlying
        /// values as Enum.GetValues does, so the dictionary methods can Zip the two by position;
        /// members without the attribute give null.
        /// </summary>
        public static IEnumerable<TAttribute> SelectPartition<TAttribute>(this Type type) where TAttribute: Attribute => Enum.GetNames(type).Select(type.GetField).Select(field => field.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().FirstOrDefault());
        /// <summary>
        /// Same walk, but each member yields all its attributes of that type, or an empty array
        /// when there are none.
        /// </summary>
        public static IEnumerable<TAttribute[]> CheckPartition<TAttribute>(this Type type) where TAttribute: Attribute => Enum.GetNames(type).Select(type.GetField).Select(field => field.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray());
        public static Dictionary<TEnum, TAttribute> SelectPartition<TEnum, TAttribute>() where TEnum: struct where TAttribute: Attribute

        {
            // Zip pairs values from GetValues with attributes from GetNames by position. For two
            // names with the same underlying value the first non-null attribute is kept.
            var type = typeof(TEnum);return Enum.GetValues(type).Cast<TEnum>().Zip(type.SelectPartition<TAttribute>(), (id, attribute) => new GroupType<TEnum, TAttribute>(id, attribute)).GroupBy(group => group.id).ToDictionary(g => g.Key, g => g.Select(group => group.attribute).FirstOrDefault(a => a != null));
        }

        public static Dictionary<TEnum, TAttribute[]> CheckPartition<TEnum, TAttribute>() where TEnum: struct where TAttribute: Attribute

        {
            // For an enum with two names for one value, ToDictionary throws ArgumentException.
            var type = typeof(TEnum);return Enum.GetValues(type).Cast<TEnum>().Zip(type.CheckPartition<TAttribute>(), (id, attributes) => new GroupType<TEnum, TAttribute[]>(id, attributes)).ToDictionary(group => group.id, group => group.attribute);
        }

        /// <summary>
        /// Looks only at the first non-inherited attribute on obj's runtime type; without one,
        /// defaultValue is returned and selector is not called.
        /// </summary>
        public static TResult DeployAddin<TAttribute, TResult>(this object obj, Func<TAttribute, TResult> selector, TResult defaultValue = default(TResult)) where TAttribute: Attribute
        {
            var attribute = obj.RemoveImage<TAttribute>();
            if (attribute == null) {
                return defaultValue;
            }

            return selector(attribute);
        }
    }
}
