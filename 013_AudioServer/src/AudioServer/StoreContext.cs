/*
 * Groups four values of independent generic types, read as ForwardingFunctionName,
 * ForwardingFunctionRegular, ForwardingFunctionRegularity and ForwardedFunctionIDs, into one
 * object that never changes after construction. All four fields feed Equals, GetHashCode and
 * ToString in the same order. This gives the object value semantics: instances with equal members
 * are equal, hash alike and print identically.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class StoreContext<T0, T1, T2, T3>
    {
        /// <summary>
        /// Each field is read-only and hidden from the debugger's member list, where the matching
        /// getter appears instead.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 syncObjectLength;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T3 activeKeywords;

        /// <summary>
        /// The four arguments go to the four properties in order, and none is validated.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public StoreContext(T0 nameToken, T1 reasonCount, T2 syncObjectLength, T3 activeKeywords)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
            this.syncObjectLength = syncObjectLength;
            this.activeKeywords = activeKeywords;
        }

        public T0 ForwardingFunctionName
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 ForwardingFunctionRegular
        {
            get
            {
                return this.reasonCount;
            }
        }

        public T2 ForwardingFunctionRegularity
        {
            get
            {
                return this.syncObjectLength;
            }
        }

        public T3 ForwardedFunctionIDs
        {
            get
            {
                return this.activeKeywords;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            StoreContext<T0, T1, T2, T3> other = value as StoreContext<T0, T1, T2, T3>;
            // Compares members in declaration order and stops at the first mismatch. If a member
            // is an array or a List<T>, only the same instance counts as equal, because those
            // types do not override Equals.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount) && EqualityComparer<T2>.Default.Equals(this.syncObjectLength, other.syncObjectLength) && EqualityComparer<T3>.Default.Equals(this.activeKeywords, other.activeKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Each of the four steps multiplies the running total by the constant and adds the
            // next member's hash. With all members null, the result is the seed times the constant
            // four times.
            return (((unchecked(-2044755080 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.syncObjectLength)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.activeKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ ForwardingFunctionName = {0}, ForwardingFunctionRegular = {1}, ForwardingFunctionRegularity = {2}, ForwardedFunctionIDs = {3} }}";
            object[] values = new object[4];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            T2 third = this.syncObjectLength;
            values[2] = (object)third != null ? third.ToString() : null;
            T3 fourth = this.activeKeywords;
            values[3] = (object)fourth != null ? fourth.ToString() : null;
            // Null members print as empty text between their equals sign and the following comma
            // or closing brace.
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
