/*
 * Holds three values of caller-chosen types, fixed by the constructor and read through curRegular,
 * curPath and curInUse. Equals, GetHashCode and ToString each walk the three fields in declaration
 * order, so two instances with matching members are equal, hash identically and print the same
 * text.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class DialogHelper<T0, T1, T2>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        /// <summary>
        /// This third member is included in every comparison, hash and string, after the first two.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 syncObjectLength;

        [System.Diagnostics.DebuggerHidden]
        public DialogHelper(T0 nameToken, T1 reasonCount, T2 syncObjectLength)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
            this.syncObjectLength = syncObjectLength;
        }

        public T0 curRegular
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 curPath
        {
            get
            {
                return this.reasonCount;
            }
        }

        public T2 curInUse
        {
            get
            {
                return this.syncObjectLength;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DialogHelper<T0, T1, T2> other = value as DialogHelper<T0, T1, T2>;
            // Stops at the first pair of members that differ. Members that are both null count as
            // equal.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount) && EqualityComparer<T2>.Default.Equals(this.syncObjectLength, other.syncObjectLength);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Extends the two-member scheme by one more multiply-and-add step: ((seed*M + h0)*M +
            // h1)*M + h2, where M is the repeated negative constant and each h is a member's
            // default-comparer hash.
            return ((unchecked(399922239 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.syncObjectLength);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ curRegular = {0}, curPath = {1}, curInUse = {2} }}";
            // One slot per member. For members "a", null and true the result is "{ curRegular = a,
            // curPath = , curInUse = True }".
            object[] values = new object[3];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            T2 third = this.syncObjectLength;
            values[2] = (object)third != null ? third.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
