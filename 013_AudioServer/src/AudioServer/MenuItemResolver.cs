/*
 * Pairs a value exposed as ObjectToWrite with one exposed as GainChangeFactor; both are of
 * caller-chosen types and fixed at construction. Instances are compared, hashed and printed by
 * these two values alone, never by reference, so two separately created objects holding equal
 * values are interchangeable.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class MenuItemResolver<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        /// <summary>
        /// Backing field for GainChangeFactor. It is read-only, so the getter always returns the
        /// constructor's second argument.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public MenuItemResolver(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 ObjectToWrite
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 GainChangeFactor
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            MenuItemResolver<T0, T1> other = value as MenuItemResolver<T0, T1>;
            // EqualityComparer<T>.Default treats two nulls as equal, so (null, 0.5) equals another
            // (null, 0.5).
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-120826823 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For members "out" and 0.5 this yields "{ ObjectToWrite = out, GainChangeFactor = 0.5
            // }", with the number formatted by the current culture.
            string format = "{{ ObjectToWrite = {0}, GainChangeFactor = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
