/*
 * An immutable pair of an output and a component with value semantics. The constructor fixes both
 * values, and Equals, GetHashCode and ToString are all derived from the two of them.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace PRIRORA.LocalIO
{
    internal sealed class ConnectionListRegistryTree<T0, T1>
    {
        [System.Diagnostics.DebuggerHidden]
        public ConnectionListRegistryTree(T0 output, T1 component)
        {
            this.outputValue = output;
            this.componentValue = component;
        }

        public T0 output {
            get { return outputValue; }
        }
        public T1 component {
            get { return componentValue; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 outputValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 componentValue;
        [System.Diagnostics.DebuggerHidden]
        public override String ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ output = ");
            // A null value appends nothing, which leaves an empty slot after the equals sign.
            builder.Append(this.outputValue);
            builder.Append(", component = ");
            builder.Append(this.componentValue);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override Boolean Equals(Object value) {
            var other = value as ConnectionListRegistryTree<T0, T1>;
            // Only another instance of this same closed generic type can be equal. Each value is
            // compared with EqualityComparer<T>.Default, so two nulls count as a match.
            return (other != null) &&
                   EqualityComparer<T0>.Default.Equals(this.outputValue, other.outputValue) &&
                   EqualityComparer<T1>.Default.Equals(this.componentValue, other.componentValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override Int32 GetHashCode() {
            var hash = 1374619226;
            // Each step multiplies the running hash by a fixed constant before it adds the next
            // value's hash, so swapping the two values normally changes the result. Overflow wraps
            // in the default unchecked context, and a null value adds 0.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(this.outputValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(this.componentValue);
            return hash;
        }
    }
}
