/*
 * Looks up an attribute of type TAttr on a property through one shared static lookup. When it
 * finds one, it pairs the first match with the value that property holds on a target object.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Pairs the attribute of a property with the value of that property
    /// </summary>
    public static class AssemblyManager
    {
        private static readonly ProjectStack _attributeLookup = new ProjectStack();

        public static ServerDictionary<TAttr, TValue>
            OpenStub<TAttr, TValue>(this object target, PropertyInfo property)
            where TAttr : Attribute
        {
            var attribute = _attributeLookup.AttachNetwork<TAttr>(property).FirstOrDefault();
            // A property without the attribute yields null instead of a pair, so callers must
            // check the result.
            if (attribute == null)
                return null;
            var value = property.GetValue(target, null);
            // A value that is not a TValue, including null, becomes default(TValue). For example,
            // an int read with TValue string gives null.
            return new ServerDictionary<TAttr, TValue>(attribute, value is TValue ? (TValue)value : default(TValue));
        }

        private static bool HasAttribute<TAttr, TValue>(ServerDictionary<TAttr, TValue> pair)
            where TAttr : Attribute
        {
            return pair.colorEnabled != null;
        }

        private static bool IsValid<TAttr, TValue>(ServerDictionary<TAttr, TValue> pair)
            where TAttr : Attribute
        {
            // Unlike HasAttribute, this also accepts a null pair and returns false for it.
            return pair != null && pair.colorEnabled != null;
        }
    }
}
