/*
 * Immutable pair of a device-type value and a ports value with value semantics. ToString, Equals
 * and GetHashCode all work from the two fields, using the default equality comparers of T0 and T1.
 * Debugger attributes hide the backing fields and step over the constructor and overrides.
 */
namespace Blacklight
{
    using System;

    internal sealed class ResourceTable<T0, T1>
    {
        /// <summary>
        /// Hidden in debugger views; the deviceType and ports properties expose the same values.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 deviceTypeValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 portsValue;

        [System.Diagnostics.DebuggerHidden]
        public ResourceTable(T0 deviceType, T1 ports)
        {
            this.deviceTypeValue = deviceType;
            this.portsValue = ports;
        }

        public T0 deviceType
        {
            get
            {
                return this.deviceTypeValue;
            }
        }

        public T1 ports
        {
            get
            {
                return this.portsValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // Append(object) renders each value through its ToString, and a null value adds
            // nothing, so a pair of 5 and null prints "{ deviceType = 5, ports =  }".
            stringBuilder.Append("{ deviceType = ");
            stringBuilder.Append(this.deviceTypeValue);
            stringBuilder.Append(", ports = ");
            stringBuilder.Append(this.portsValue);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The "as" cast yields null for null or for any other type, including ResourceTable
            // with swapped type arguments, so those comparisons return false.
            ResourceTable<T0, T1> tuple = value as ResourceTable<T0, T1>;
            return tuple != null
              && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.deviceTypeValue,tuple.deviceTypeValue)
              && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.portsValue,tuple.portsValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds each field's hash into a seed by multiplying by a fixed factor and adding,
            // relying on default unchecked arithmetic to wrap on overflow; equal pairs hash alike
            // because the same comparers serve Equals.
            int hash = 911562571;
            hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.deviceTypeValue);
            hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.portsValue);
            return hash;
        }
    }
}
