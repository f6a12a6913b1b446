/*
 * Holds two values as one immutable unit with value semantics. Read-only fields are set once by
 * the constructor and exposed through two properties, and equality, hashing and text output are
 * all derived from both fields.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;

    internal sealed class ConditionHelper<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [System.Diagnostics.DebuggerHidden]
        public ConditionHelper(T0 nameInstance, T1 handlerHandle)
        {
            this.first = nameInstance;
            this.second = handlerHandle;
        }

        public T0 header
        {
            get
            {
                return first;
            }
        }

        public T1 valueStrings
        {
            get
            {
                return second;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ConditionHelper<T0, T1> other = value as ConditionHelper<T0, T1>;
            // Null, another type or other type arguments make the cast yield null and the result
            // false; otherwise both fields must match under their default comparers.
            return other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed product is folded with the first field's hash and then the second's, so
            // field order affects the hash; a null field adds 0.
            return (unchecked(1713651506 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Produces text such as { header = a, valueStrings = b }, with the doubled braces
            // printed literally.
            return string.Format(null, "{{ header = {0}, valueStrings = {1} }}", new object[]{ first, second });
        }
    }
}
