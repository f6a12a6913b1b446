/*
 * Reads the value of a property that carries a given attribute and pairs it with that attribute
 * instance. Property lists and per-property attribute lookups both go through one shared
 * AttributedPropertyCache, so the reflection results are reused across calls.
 */
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib.Reflection
{
    public class AttributedValue<TAttribute, TValue> where TAttribute : System.Attribute
    {
        public AttributedValue(TAttribute attribute, TValue value)
        {
            Attribute = attribute;
            Value = value;
        }

        public TAttribute Attribute { get; }
        public TValue Value { get; }
    }

    public static class AttributeReflectionExtensions
    {
        /// <summary>
        /// One cache for the whole process, shared by both overloads below.
        /// </summary>
        private static readonly AttributedPropertyCache s_attributedPropertyCache = new AttributedPropertyCache();

        /// <summary>
        /// The value of the first property of the object's type that carries the attribute; null
        /// when no property carries it.
        /// </summary>
        public static AttributedValue<TPropertyAttribute, TValue> GetPropertyValue<TPropertyAttribute, TValue>(this object toInterrogate)
            where TPropertyAttribute : System.Attribute
        {
            return s_attributedPropertyCache.GetPropertyInfo(toInterrogate.GetType())
                .Select(propertyInfo => toInterrogate.GetPropertyValue<TPropertyAttribute, TValue>(propertyInfo))
                .FirstOrDefault(value => value != null);
        }

        /// <summary>
        /// Returns null when the property lacks the attribute; otherwise it pairs the attribute's
        /// first instance with the property's value.
        /// </summary>
        public static AttributedValue<TPropertyAttribute, TValue> GetPropertyValue<TPropertyAttribute, TValue>(this object toInterrogate, PropertyInfo propertyInfo)
            where TPropertyAttribute : System.Attribute
        {
            var attr = s_attributedPropertyCache.GetCustomAttributes<TPropertyAttribute>(propertyInfo).FirstOrDefault();

            if (attr == null)
            {
                return null;
            }

            var value = propertyInfo.GetValue(toInterrogate, null);
            // A null value, or one that is not a TValue, becomes default(TValue), yet the pair is
            // still non-null, so the first overload stops at this property.
            return new AttributedValue<TPropertyAttribute, TValue>(attr, value is TValue ? (TValue)value : default(TValue));
        }
    }
}
