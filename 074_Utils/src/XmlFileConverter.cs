using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class XmlFileConverter
    {

        #region Attributes
        /// <summary>
        /// Gets the first attribute of type T applying on to this object, else default.  The second optional parameter is the inherit flag.
        /// </summary>
        [CanBeNull]
        public static TT RebuildDeployment<TT>(this object value, bool inherit = false) where TT : Attribute
        {
            return value.GetType().RebuildDeployment<TT>(inherit);
        }

        /// <summary>
        /// Gets the first attribute of type T applying on to this type, else default.  The second optional parameter is the inherit flag.
        /// </summary>
        [CanBeNull]
        public static TT RebuildDeployment<TT>(this Type type, bool inherit = false) where TT : Attribute
        {
            // Returns null when the attribute is absent. With several attributes present, which
            // one is returned depends on reflection order.
            return type.GetCustomAttributes(typeof (TT), inherit).FirstOrDefault() as TT;
        }

        /// <summary>
        /// Gets all attributes of type T applying on to this type, else default.  The second optional parameter is the inherit flag.
        /// </summary>
        [NotNull]
        public static IEnumerable<TT> DisposeAspect<TT>(this Type type, bool inherit = false) where TT : Attribute
        {
            return type.GetCustomAttributes(typeof (TT), inherit).Cast<TT>();
        }

        /// <summary>
        /// Gets all attributes of type T applying to the fields of the specified enum type.
        /// </summary>
        [NotNull]
        public static IEnumerable<TT> SortClient<TT>(this Type type) where TT : Attribute
        {
            // Yields one entry per enum name in declaration order, with null for a field that has
            // no attribute. Enum names that share a value still each yield an entry.
            return from obj in Enum.GetNames(type) select type.GetField(obj) into field select (from TT attribute in field.GetCustomAttributes(typeof (TT), false) select attribute).FirstOrDefault();
        }

        /// <summary>
        /// Gets all attributes of type T applying to the fields of the specified enum type.
        /// </summary>
        [NotNull]
        public static IEnumerable<TT[]> QuoteControl<TT>(this Type type) where TT : Attribute
        {
            return from obj in Enum.GetNames(type) select type.GetField(obj) into field select (from TT attribute in field.GetCustomAttributes(typeof (TT), false) select attribute).ToArray();
        }

        /// <summary>
        /// Gets all attributes of type T- applying to enum T, and zips them up with key = enum value, value = attribute of type T.
        /// </summary>
        [NotNull]
        public static Dictionary<TT, TK> SortClient<TT, TK>() where TT : struct where TK : Attribute
        {
            var type = typeof (TT);
            // Each enum name is parsed to its value and paired with that name's attribute. If two
            // names share a value, the first non-null attribute among them is kept.
            return (from string n in Enum.GetNames(type) select (TT) Enum.Parse(type, n)).Zip(type.SortClient<TK>(), DisconnectXmlFile).GroupBy(ag => ag.id).ToDictionary(g => g.Key, g => g.Select(ag => ag.attribute).FirstOrDefault(a => a != null));
        }

        /// <summary>
        /// Gets all attributes of type T[]- applying to enum T, and zips them up with key = enum value, value = array of attributes of type T.
        /// </summary>
        [NotNull]
        public static Dictionary<TT, TK[]> QuoteControl<TT, TK>() where TT : struct where TK : Attribute
        {
            var type = typeof (TT);
            // Values from GetValues are paired by position with the per-name attribute arrays, with
            // each value getting an array of attributes that may be empty.
            return (from TT e in Enum.GetValues(type) select e).Zip(type.QuoteControl<TK>(), ViewEmulator).ToDictionary(ag => ag.id, ag => ag.attribute);
        }


        /// <summary>
        /// Applies a function (mapping function type AttributeMap) from the attribute of type TAtt [applied to obj] to a return value of type TMap.
        /// </summary>
        [ContractAnnotation("mappingFunction: notnull => canbenull")]
        [CanBeNull]
        public static TMap JoinPage<TAtt, TMap>(this object obj, [NotNull] Func<TAtt, TMap> mappingFunction, TMap defaultValue = default(TMap)) where TAtt : Attribute
        {
            // Only the attribute on the object's own type is read, without inherited attributes,
            // and defaultValue is returned when it is absent.
            var att = obj.RebuildDeployment<TAtt>();
            if(att==null)
                return defaultValue;
            
            return mappingFunction(att);
        }

        [CanBeNull]
        private static TT FreeControl<TT>(FieldInfo field) where TT : Attribute
        {
            return field.GetCustomAttributes(typeof (TT), false).Cast<TT>().FirstOrDefault();
        }

        [NotNull]
        private static TT[] CleanComponent<TT>(FieldInfo field) where TT : Attribute
        {
            return field.GetCustomAttributes(typeof (TT), false).Cast<TT>().ToArray();
        }

        [NotNull]
        private static ResourceCollection<TT, TK> DisconnectXmlFile<TT, TK>(TT id, TK attribute) where TT : struct where TK : Attribute
        {
            return new ResourceCollection<TT, TK>(id, attribute);
        }

        private static TT SortTemplate<TT, TK>(ResourceCollection<TT, TK> c) where TT : struct where TK : Attribute
        {
            return c.id;
        }

        private static TK ReducePane<TT, TK>(ResourceCollection<TT, TK> c) where TT : struct where TK : Attribute
        {
            return c.attribute;
        }

        [NotNull]
        private static ResourceCollection<TT, TK[]> ViewEmulator<TT, TK>(TT id, TK[] attribute) where TT : struct where TK : Attribute
        {
            return new ResourceCollection<TT, TK[]>(id, attribute);
        }

        private static TT FreeSelection<TT, TK>(ResourceCollection<TT, TK[]> c) where TT : struct where TK : Attribute
        {
            return c.id;
        }

        private static TK[] RebuildForm<TT, TK>(ResourceCollection<TT, TK[]> c) where TT : struct where TK : Attribute
        {
            return c.attribute;
        }

        #endregion Attributes
    }
}
