/*
 * Holds an immutable pair of a result and an index and compares them by value. Both fields are set
 * once in the constructor and never change. Equals, GetHashCode and ToString all read the same two
 * fields, so two instances with equal parts are interchangeable as dictionary keys or set members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Routing.ViewModels
{
    internal sealed class ContextTypeDatabaseEditor<T0, T1> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 resultValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 indexValue;

        [DebuggerHidden]
        public ContextTypeDatabaseEditor(T0 result, T1 index)
        {
            this.resultValue = result;
            this.indexValue = index;
        }

        public T0 result { get { return resultValue; } }

        public T1 index { get { return indexValue; } }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for null input or any other type, including a pair with
            // different type arguments, so those compare unequal.
            var other = value as ContextTypeDatabaseEditor<T0, T1>;
            return other != null &&
                   EqualityComparer<T0>.Default.Equals(resultValue, other.resultValue) &&
                   EqualityComparer<T1>.Default.Equals(indexValue, other.indexValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds each part's hash into the running value by multiply-then-add; unchecked lets
            // the arithmetic wrap on overflow instead of throwing.
            int num = -1666704139; unchecked { num = num * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(resultValue); } unchecked { num = num * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(indexValue); } return num;
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null part formats as empty text, so a pair of two nulls prints as "{ result = ,
            // index =  }".
            return string.Format((IFormatProvider)null, "{{ result = {0}, index = {1} }}",resultValue?.ToString(),indexValue?.ToString());
        }
    }
}
