/*
 * Immutable generic pair of a deviceType value and a ports value with value equality. Two
 * instances are equal when both components are equal under the default comparers, and the hash
 * code and string form are built from the same two components. Debugger attributes hide the
 * backing fields and the overridden members while debugging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Blacklight
{
    internal sealed class ReferenceEditor<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 deviceTypeValue;

        public T0 deviceType
        {
            get { return deviceTypeValue; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 portsValue;
        public T1 ports
        {
            get { return portsValue; }
        }

        [DebuggerHidden]
        public ReferenceEditor(T0 deviceType, T1 ports)
        {
            this.deviceTypeValue = deviceType;
            this.portsValue = ports;
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ReferenceEditor<T0, T1> other = value as ReferenceEditor<T0, T1>;
            // Null, or an object that is not this exact closed generic type, gives false.
            // Components are compared with EqualityComparer's default, so two null components
            // count as equal.
            return other != null && EqualityComparer<T0>.Default.Equals(this.deviceTypeValue, other.deviceTypeValue) && EqualityComparer<T1>.Default.Equals(this.portsValue, other.portsValue);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash is a seed constant times a multiplier plus the first component's hash, all
            // times the multiplier again, plus the second component's hash. Because of this,
            // swapping the two components' values changes the result.
            return (unchecked(338916648 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.deviceTypeValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.portsValue);
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            T0 first = this.deviceTypeValue;
            T1 second = this.portsValue;
            object[] values = new object[]
            {
                first != null ? first.ToString() : null,
                second != null ? second.ToString() : null
            };
            // Doubled braces produce literal braces, giving for example "{ deviceType = X, ports =
            // Y }"; a null component prints as empty.
            return string.Format((IFormatProvider)null, "{{ deviceType = {0}, ports = {1} }}", values);
        }
    }
}
