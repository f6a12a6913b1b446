/*
 * Attribute lookup helpers. ProcessVector returns the first TAttribute on a type or on an object's
 * runtime type, or null, and ConnectStream returns all of them. AddDrive maps an object's
 * attribute through a selector or falls back to a default. The enum helpers read attributes from
 * each member's field in Enum.GetNames order, and the generic overloads pair those results with
 * Enum.GetValues into dictionaries keyed by member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    public static class Memory
    {
        public static TAttribute ProcessVector<TAttribute>(this object target,
            bool inherit = false) where TAttribute : Attribute
        {
            return ProcessVector<TAttribute>(target.GetType(), inherit);
        }

        public static TAttribute ProcessVector<TAttribute>(this Type type,
            bool inherit = false) where TAttribute : Attribute
        {
            return type.GetCustomAttributes(typeof (TAttribute), inherit).FirstOrDefault() as TAttribute;
        }

        public static IEnumerable<TAttribute> ConnectStream<TAttribute>(this Type type,
            bool inherit = false) where TAttribute : Attribute
        {
            return
                type.GetCustomAttributes(typeof (TAttribute), inherit).Cast<TAttribute>();
        }

        /// <summary>
        /// Yields one element per enum name, with null for a member that lacks the attribute.
        /// </summary>
        public static IEnumerable<TAttribute> FormatAction<TAttribute>(this Type type)where TAttribute:Attribute
            => Enum.GetNames(type).Select(type.GetField).Select(j => j.GetCustomAttributes(typeof (TAttribute), false).Cast<TAttribute>().FirstOrDefault());

        public static IEnumerable<TAttribute[]> ResolveCommand<TAttribute>(this Type type)where TAttribute:Attribute =>
            Enum.GetNames(type).Select(type.GetField).Select(j => j.GetCustomAttributes(typeof (TAttribute), false).Cast<TAttribute>().ToArray());

        public static Dictionary<TEnum, TAttribute> FormatAction<TEnum, TAttribute>()where TEnum:struct where TAttribute : Attribute
        {
            var enumType = typeof (TEnum);
            // GetNames and GetValues list members in the same order, so Zip lines each attribute
            // up with its value; for enum { A, [X] B } the result is { A: null, B: the X instance
            // }. Two names sharing one value give a duplicate key, and ToDictionary then throws
            // ArgumentException.
            return
            enumType.FormatAction<TAttribute>().Zip(Enum.GetValues(enumType).Cast<TEnum>(), (attr, val) => new StubToken<TEnum, TAttribute>(val, attr))
                .ToDictionary(l => l.id, j => j.attribute);  
        }

        public static Dictionary<TEnum, TAttribute[]> ResolveCommand<TEnum, TAttribute>() where TEnum :struct  where TAttribute : Attribute
        {
            var enumType = typeof (TEnum);
            return
            enumType.ResolveCommand<TAttribute>().Zip(Enum.GetValues(enumType).Cast<TEnum>(), (attr, val) => new StubToken<TEnum, TAttribute[]>(val, attr)).ToDictionary(l => l.id, j => j.attribute);  
        }

        public static TResult AddDrive<TAttribute, TResult>(this object target, Func<TAttribute, TResult> selector, TResult defaultValue = default(TResult))where TAttribute:Attribute
        {
            // Uses inherit false, so an attribute declared only on a base class is not seen.
            var attribute = target.ProcessVector<TAttribute>();
            return attribute == null ? defaultValue : selector(attribute);
        }
    }
}
