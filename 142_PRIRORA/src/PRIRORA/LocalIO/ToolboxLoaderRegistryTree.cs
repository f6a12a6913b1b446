/*
 * An immutable pair of a component number and a name with value equality.
 * ProcessLoaderRegistryTree's component factory uses it to carry both values from one Select step
 * to the next.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace PRIRORA.LocalIO
{
    internal sealed class ToolboxLoaderRegistryTree<T0, T1>
    {
        [System.Diagnostics.DebuggerHidden]
        public ToolboxLoaderRegistryTree(T0 componentNumber, T1 name)
        {
            this.componentNumberValue = componentNumber;
            this.nameValue = name;
        }

        public T0 componentNumber {
            get { return componentNumberValue; }
        }
        public T1 name {
            get { return nameValue; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 componentNumberValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 nameValue;
        [System.Diagnostics.DebuggerHidden]
        public override String ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ componentNumber = ");
            builder.Append(this.componentNumberValue);
            builder.Append(", name = ");
            // A null name appends nothing, so the text ends in "name =  }".
            builder.Append(this.nameValue);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override Boolean Equals(Object value) {
            var other = value as ToolboxLoaderRegistryTree<T0, T1>;
            // The values are equal only when the other object is this exact pair type with
            // matching type arguments and both values match under the default comparers, which
            // treat two nulls as equal.
            return (other != null) &&
                   EqualityComparer<T0>.Default.Equals(this.componentNumberValue, other.componentNumberValue) &&
                   EqualityComparer<T1>.Default.Equals(this.nameValue, other.nameValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override Int32 GetHashCode() {
            var hash = 1542090451;
            // Each hash is folded in after the running total is multiplied, so the result depends
            // on both values and their order. Overflow wraps silently in the default unchecked
            // context, and a null contributes 0.
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(this.componentNumberValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(this.nameValue);
            return hash;
        }
    }
}
