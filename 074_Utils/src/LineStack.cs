using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    public static class LineStack
    {
        //Gets an attribute on the type of the object
        public static TAttribute InsertLine<TAttribute>(this object value, bool inherit = false) where TAttribute : Attribute
        {
            return value.GetType().InsertLine<TAttribute>(inherit);
        }

        public static TAttribute InsertLine<TAttribute>(this Type type, bool inherit = false) where TAttribute : Attribute
        {
            // Returns null when the type has no such attribute.
            return type.GetCustomAttributes(typeof(TAttribute), inherit).FirstOrDefault() as TAttribute;
        }

        //Gets all the attributes of the attribute type supplied that this type has.
        public static IEnumerable<TAttribute> ChangePath<TAttribute>(this Type type, bool inherit = false) where TAttribute : Attribute
        {
            return type.GetCustomAttributes(typeof(TAttribute), inherit).Cast<TAttribute>();
        }

        //Gets all the values of the attribute type supplied that this enum type has.
        public static IEnumerable<TAttribute> DisposeWindow<TAttribute>(this Type enumType) where TAttribute : Attribute
        {
            // Yields one entry per enum name in declaration order, with null for fields lacking
            // the attribute.
            return Enum.GetNames(enumType).Select(name => enumType.GetField(name)).Select(GetFieldAttribute<TAttribute>);
        }

        private static TAttribute GetFieldAttribute<TAttribute>(FieldInfo field)
            where TAttribute : Attribute
        {
            return field.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().FirstOrDefault();
        }

        public static Dictionary<TEnum, TAttribute> DisposeWindow<TEnum, TAttribute>() where TEnum : struct where TAttribute : Attribute
        {
            Type enumType = typeof(TEnum);
            // Pairs values with attributes by position, relying on GetValues and GetNames using
            // the same order; for enum members sharing a value the first non-null attribute is
            // kept.
            return Enum.GetValues(enumType).Cast<TEnum>().Zip(DisposeWindow<TAttribute>(enumType), (id, attribute) => new { id, attribute }).GroupBy(pair => pair.id).ToDictionary(g => g.Key, g => g.Select(pair => pair.attribute).FirstOrDefault(a => a != null));
        }
    }
}
