/*
 * Pairs two values of arbitrary types that are fixed at construction and never changed, and gives
 * the pair value semantics. Two instances are equal when both members are equal, and their hash
 * codes then agree because both are computed from the same members in the same order.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class BuilderConverter<T0, T1>
    {
        /// <summary>
        /// The debugger never shows this field in its member view; only the matching getter appears
        /// there.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public BuilderConverter(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 curSolo
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 curFeedSlot
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            BuilderConverter<T0, T1> other = value as BuilderConverter<T0, T1>;
            // EqualityComparer<T>.Default lets null members compare equal to each other without
            // throwing, and types that implement IEquatable<T> use their own Equals.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-1097489223 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces, so for members 2 and "x" the result is "{
            // curSolo = 2, curFeedSlot = x }".
            string format = "{{ curSolo = {0}, curFeedSlot = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
