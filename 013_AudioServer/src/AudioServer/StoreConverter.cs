/*
 * Stores three values of caller-chosen types, exposed as curSolo, curInputNumber and curFeedSlot,
 * in fields that only the constructor writes. The overrides below compare, hash and print exactly
 * these three in declaration order, so the object acts as an immutable composite key whose
 * identity is its contents.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class StoreConverter<T0, T1, T2>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 syncObjectLength;

        /// <summary>
        /// Arguments are stored by position: the first to curSolo, the second to curInputNumber and
        /// the third to curFeedSlot.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public StoreConverter(T0 nameToken, T1 reasonCount, T2 syncObjectLength)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
            this.syncObjectLength = syncObjectLength;
        }

        public T0 curSolo
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 curInputNumber
        {
            get
            {
                return this.reasonCount;
            }
        }

        public T2 curFeedSlot
        {
            get
            {
                return this.syncObjectLength;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            StoreConverter<T0, T1, T2> other = value as StoreConverter<T0, T1, T2>;
            // For (true, 2, 5) against (true, 2, 6), the first two checks pass and the third
            // fails, so the result is false.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount) && EqualityComparer<T2>.Default.Equals(this.syncObjectLength, other.syncObjectLength);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Three multiply-and-add rounds. Equal members always give equal results, while
            // unequal instances can still collide and are told apart by Equals.
            return ((unchecked(1717973450 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.syncObjectLength);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ curSolo = {0}, curInputNumber = {1}, curFeedSlot = {2} }}";
            // Three slots, to match the three placeholders in the format string above.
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
