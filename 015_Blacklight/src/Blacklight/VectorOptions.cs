/*
 * Immutable generic pair of a deviceType and a ports value, with value equality. Equals and
 * GetHashCode both compare the two fields through EqualityComparer.Default, so pairs with equal
 * fields are equal and hash alike. ToString renders both fields.
 */
using System;

namespace Blacklight
{
    internal sealed class VectorOptions<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 deviceTypeField;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 portsField;
        [System.Diagnostics.DebuggerHidden]
        public VectorOptions(T0 deviceType, T1 ports)
        {
            this.deviceTypeField = deviceType;
            this.portsField = ports;
        }
        public T0 deviceType
        {
            get
            {
                return deviceTypeField;
            }
        }
        public T1 ports
        {
            get
            {
                return portsField;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast makes null, any other type, and VectorOptions with other type arguments
            // all compare unequal.
            var other = value as VectorOptions<T0, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(deviceTypeField, other.deviceTypeField) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(portsField, other.portsField);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The two field hashes are combined in order by multiply-and-add, so the same values
            // placed in swapped fields usually give different hashes.
            return (unchecked(338916648 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(deviceTypeField)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(portsField);
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces are literal, so the output reads "{ deviceType = X, ports = Y }". A
            // null field becomes a null argument, which String.Format prints as empty.
            string format = "{{ " + "deviceType = {0}, " + "ports = {1}" + " }}";
            object[] args = new object[2];
            T0 deviceTypeValue = deviceTypeField;
            args[0] = (object) deviceTypeValue != null ? deviceTypeValue.ToString() : null;
            T1 portsValue = portsField;
            args[1] = (object) portsValue != null ? portsValue.ToString() : null;
            return System.String.Format((IFormatProvider) null, format, args);
        }
    }
}
