/*
 * Holds an immutable pair of values of two generic types with value semantics, so instances can
 * act as composite keys. Two instances are equal only when both components match under each type's
 * default equality comparer, and the hash code and text form combine both components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GenericFunctionLib
{
    sealed class ComponentInvokerActivityQueue<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 leftValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 rightValue;

        [DebuggerHidden]
        public ComponentInvokerActivityQueue(T0 queryHeader, T1 currentKeywords)
        {
            this.leftValue = queryHeader;
            this.rightValue = currentKeywords;
        }

        public T0 left => leftValue;
        public T1 right => rightValue;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ComponentInvokerActivityQueue<T0, T1> h = value as ComponentInvokerActivityQueue<T0, T1>;
            return h != null &&
                   EqualityComparer<T0>.Default.Equals(leftValue, h.leftValue) &&
                   EqualityComparer<T1>.Default.Equals(rightValue, h.rightValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The left hash is mixed in before the multiplication and the right hash after it, so
            // swapping the two values usually yields a different hash.
            return (unchecked(-674265753 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(leftValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(rightValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null component prints as empty text, and the doubled braces print literal braces.
            return string.Format(null, "{{ left = {0}, right = {1} }}", new object[2] { leftValue?.ToString(), rightValue?.ToString() });
        }
    }
}
