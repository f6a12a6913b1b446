/*
 * Keeps two values of generic types, set once through the constructor and returned unchanged by
 * parameterControllers and index. Equality is by the value of both members, and the hash is built
 * from the same members, so equal instances can be used interchangeably as dictionary or set keys.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class DeviceProvider<T0, T1>
    {
        /// <summary>
        /// Private backing store for parameterControllers, hidden in the debugger's view.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public DeviceProvider(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 parameterControllers
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 index
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DeviceProvider<T0, T1> other = value as DeviceProvider<T0, T1>;
            // Any argument that is not exactly DeviceProvider<T0, T1>, including null, yields
            // false before any member is compared.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // With both members null, each default comparer returns 0, which leaves just the seed
            // multiplied by the constant twice.
            return (unchecked(-96785590 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Produces text such as "{ parameterControllers = p, index = 3 }". A null member
            // leaves its slot empty.
            string format = "{{ parameterControllers = {0}, index = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
