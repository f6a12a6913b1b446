/*
 * Wraps two generic values, formatComponent and legNum, in a sealed object whose fields cannot
 * change after the constructor runs. Value equality over both fields, a matching hash and a
 * readable ToString make it usable as a composite key, for instance in a dictionary or for
 * grouping.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class NodeScope<T0, T1>
    {
        /// <summary>
        /// The debugger never displays this field; formatComponent exposes the same value.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public NodeScope(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 formatComponent
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 legNum
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            NodeScope<T0, T1> other = value as NodeScope<T0, T1>;
            // An instance is equal only to another NodeScope with identical type arguments and
            // matching members. A null argument gives false.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Order matters: the first member's hash is multiplied once more than the second's, so
            // (a, b) and (b, a) generally hash differently.
            return (unchecked(150754680 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ formatComponent = {0}, legNum = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
