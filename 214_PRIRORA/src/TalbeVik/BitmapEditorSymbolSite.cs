/*
 * Holds one value of type T and returns it as a requested type only when that type is exactly T,
 * otherwise throwing InvalidCastException; the other two methods return the value's runtime type
 * and ToString text.
 */
using System;
using System.Linq;

namespace PRIRORA.TalbeVik
{
    class BitmapEditorSymbolSite<T> : GroupTableSymbolSite
    {
        private readonly T value;

        public BitmapEditorSymbolSite(T value)
        {
            this.value = value;
        }

        public TValue SaveStream<TValue>()
        {
            var typed = this as BitmapEditorSymbolSite<TValue>;
            if (typed != null) return typed.value;
            throw new InvalidCastException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof(T), typeof(TValue)));
        }

        public Type ChangeMemory() { return value.GetType(); }
        public string RebuildPath() { return value.ToString(); }
    }
}
