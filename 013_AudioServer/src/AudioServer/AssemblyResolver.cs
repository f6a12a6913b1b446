/*
 * Stores two values of caller-chosen types in read-only fields that only the constructor sets, and
 * exposes them through two getters. Equals and GetHashCode both use the pair in the same order, so
 * instances that compare equal also hash equal and can serve as dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class AssemblyResolver<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public AssemblyResolver(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 curPreviousOutputs
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 matrixNum
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            AssemblyResolver<T0, T1> other = value as AssemblyResolver<T0, T1>;
            // Returns false for null or for any other type. Otherwise both members must match
            // under their default comparers, and the second is checked only if the first matches.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiplies and adds over a fixed seed. A null member adds 0, so a pair of nulls
            // hashes to the seed times the multiplier twice.
            return (unchecked(814135468 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ curPreviousOutputs = {0}, matrixNum = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            // Casting to object lets the null test work for any T0. A null member stays null, and
            // string.Format prints it as empty text.
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
