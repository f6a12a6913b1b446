/*
 * Holds an immutable pair of a port and a name with value equality, so two pairs built from equal
 * components compare equal and hash alike. In this program it pairs each primary MADI port driver
 * with the display name assigned to it.
 */
using System;
using System.Collections.Generic;

namespace BulkIO.GenericControl
{
    internal sealed class PortNamePair<T0,T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 portValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 nameValue;

        [System.Diagnostics.DebuggerHidden]
        public PortNamePair(T0 port,
                T1 name)
        {
            this.portValue = port;
            this.nameValue = name;
        }

        public T0 port
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.portValue;
            }
        }

        public T1 name
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.nameValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for any other type, including a pair with different type
            // arguments, so those compare unequal.
            var other = value as PortNamePair<T0,T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(portValue, other.portValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(nameValue, other.nameValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the two component hashes as (seed + hash(port)) * multiplier + hash(name),
            // so pairs that are equal under Equals get equal hashes; a null component contributes
            // zero through the default comparer.
            return (unchecked(-1629290530 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.portValue)) * -1521134295
                + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.nameValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null component is passed as a null argument, which string.Format renders as empty
            // text, e.g. "{ port = , name = x }".
            return string.Format((System.IFormatProvider)null, "{{ port = {0}, name = {1} }}",
                (object)this.portValue != null ? this.portValue.ToString() : null,
                (object)this.nameValue != null ? this.nameValue.ToString() : null);
        }
    }
}
