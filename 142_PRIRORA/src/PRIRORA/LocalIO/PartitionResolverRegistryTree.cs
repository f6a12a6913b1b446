/*
 * An immutable pair of an input and a component that compares by value. The two read-only fields
 * set in the constructor drive equality, hashing and the text form.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace PRIRORA.LocalIO
{
    internal sealed class PartitionResolverRegistryTree<T0, T1>
    {
        [System.Diagnostics.DebuggerHidden]
        public PartitionResolverRegistryTree(T0 input, T1 component)
        {
            this.inputValue = input;
            this.componentValue = component;
        }

        public T0 input {
            get { return inputValue; }
        }
        public T1 component {
            get { return componentValue; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 inputValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 componentValue;
        [System.Diagnostics.DebuggerHidden]
        public override String ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ input = ");
            // Append with a null object adds nothing, so a null input prints as an empty slot.
            builder.Append(this.inputValue);
            builder.Append(", component = ");
            builder.Append(this.componentValue);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override Boolean Equals(Object value) {
            var other = value as PartitionResolverRegistryTree<T0, T1>;
            // The as cast returns null for any other type, including the same pair type with
            // different type arguments. The values are then compared with the default comparers,
            // so nulls are handled.
            return (other != null) &&
                   EqualityComparer<T0>.Default.Equals(this.inputValue, other.inputValue) &&
                   EqualityComparer<T1>.Default.Equals(this.componentValue, other.componentValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override Int32 GetHashCode() {
            var hash = -817568894;
            // The seed and multiplier mix the input before the component, so order matters.
            // Arithmetic wraps on overflow in the default unchecked context, and a null value
            // contributes 0.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(this.inputValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(this.componentValue);
            return hash;
        }
    }
}
