/*
 * Holds a vm and an i, fixed at construction, and compares them by value: two instances are equal
 * when both members match under the default comparers, and the hash and text form follow the same
 * pair.
 */
using System;
using System.Collections.Generic;

namespace Effects.ViewModels
{
    internal sealed class SymbolContextDatabaseEditor<T0, T1>
    {
        private readonly T0 _vm;
        private readonly T1 _i;

        public SymbolContextDatabaseEditor(T0 vm, T1 i)
        {
            _vm = vm;
            _i = i;
        }

        public T0 vm
        {
            get { return _vm; }
        }

        public T1 i
        {
            get { return _i; }
        }

        public override bool Equals(object value)
        {
            // The cast yields null for null or any other type, so Equals returns false then.
            var other = value as SymbolContextDatabaseEditor<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(_vm, other._vm)
                && EqualityComparer<T1>.Default.Equals(_i, other._i);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                int hash = 1634315158 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(_vm);
                return hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_i);
            }
        }

        public override string ToString()
        {
            // Null members print as empty text, so vm null and i 5 give "{ vm = , i = 5 }".
            return string.Format((IFormatProvider)null, "{{ vm = {0}, i = {1} }}", _vm?.ToString(), _i?.ToString());
        }
    }
}
