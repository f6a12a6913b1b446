/*
 * Holds two values of any types, curFormatter and curFormatData, in read-only fields that the
 * constructor assigns once. Equality compares both values, the hash combines both and ToString
 * prints both, so separate instances built from equal values are treated as the same value.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class RegistryAttribute<T0, T1>
    {
        /// <summary>
        /// The debugger shows curFormatter instead of this field.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public RegistryAttribute(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 curFormatter
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 curFormatData
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            RegistryAttribute<T0, T1> other = value as RegistryAttribute<T0, T1>;
            // A null or differently typed argument fails the as-cast and returns false. The second
            // member is compared only after the first matches.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Unequal pairs may still collide, since hashing only needs equal instances to agree;
            // Equals settles the difference.
            return (unchecked(1241717157 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ curFormatter = {0}, curFormatData = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            // The format string has two placeholders and the array two entries, so both must
            // change together if a member is added.
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
