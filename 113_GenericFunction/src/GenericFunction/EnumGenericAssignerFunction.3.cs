/*
 * Groups small helpers: an immutable two-value pair compared by value, an abstract base whose
 * instances report no action-linkable functions, and one static trace source that every caller
 * shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    internal sealed class ValuePair<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 leftValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 rightValue;

        [System.Diagnostics.DebuggerHidden]
        public ValuePair(T0 leftValue, T1 rightValue)
        {
            this.leftValue = leftValue;
            this.rightValue = rightValue;
        }
        public T0 left
        {
            get
            {
                return leftValue;
            }
        }

        public T1 right
        {
            get
            {
                return rightValue;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(Object value)
        {
            ValuePair<T0, T1> anon = value as ValuePair<T0, T1>;
            // The `as` cast gives null for null or any other type, so Equals is false unless both
            // components match under their default comparers, which also accept null components.
            return anon != null && EqualityComparer<T0>.Default.Equals(leftValue, anon.leftValue) && EqualityComparer<T1>.Default.Equals(rightValue, anon.rightValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Equal pairs get equal hashes because each component's default hash is folded in by
            // multiply-and-add.
            return (unchecked(-674265753 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(leftValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(rightValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literally, so a pair of 1 and "a" formats as "{ left = 1, right
            // = a }".
            return String.Format(null, "{{ left = {0}, right = {1} }}", leftValue, rightValue);
        }
    }
    internal abstract class NoActionLinkableFunctions : IHasActionLinkableFunctions
    {
        protected NoActionLinkableFunctions() {}
        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions {
            // Each read returns an empty sequence, so derived classes report no linkable
            // functions.
            get { return Enumerable.Empty<GenericAssignerFunction>(); }
        }
    }
    internal static class EnumGenericAssignerFunctionTracing
    {
        public static SeverityTraceSource Trace = new SeverityTraceSource("EnumGenericAssignerFunction");
    }
}
