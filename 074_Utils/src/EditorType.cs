/*
 * Extension that pairs one property's first TAttribute with that property's current value on the
 * target, taking the attribute list from a shared static EmulatorService cache. It returns null
 * when the property has no such attribute, and a value that is not a TValue, null included,
 * becomes default(TValue).
 */
using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    public static class EditorType
    {
        private static readonly EmulatorService AttributeCache = new EmulatorService();

        public static FunctionType<TAttribute, TValue> ConnectStream<TAttribute, TValue>(
            this object target, PropertyInfo property)where TAttribute : Attribute
        {
            var attribute = AttributeCache.FreeClient<TAttribute>(property).FirstOrDefault();
            if (attribute == null) return null;
            var value = property.GetValue(target, null);
            return new FunctionType<TAttribute, TValue>(attribute, value is TValue
                ? (TValue) value
                : default(TValue));
        }
    }
}
