/*
 * Immutable pair of two values of any types with read-only properties, value-based equality, a
 * hash code combined from both components, and a readable string form.
 */
using System;

#pragma warning disable
namespace PRIRORA.AssignerGroups
{
    internal sealed class ToolboxFactory<T0, T1>
    {
        public ToolboxFactory(T0 controlId, T1 functionId)
        {
            this.controlIdValue = controlId;
            this.functionIdValue = functionId;
        }
        public T0 controlId
        {
            get
            {
                return this.controlIdValue;
            }
        }
        public T1 functionId
        {
            get
            {
                return this.functionIdValue;
            }
        }
        /// <summary>
        /// Because the class is sealed, only the same closed generic type can match. Null gives
        /// false, and each component is compared with EqualityComparer&lt;T&gt;.Default, so null
        /// components count as equal.
        /// </summary>
        public override bool Equals(object value)
        {
            ToolboxFactory<T0, T1> toolboxFactory = value as ToolboxFactory<T0, T1>;
            return toolboxFactory != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.controlIdValue, toolboxFactory.controlIdValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.functionIdValue, toolboxFactory.functionIdValue);
        }
        public override int GetHashCode()
        {
            // The hash combines a fixed seed product with the first component's hash, multiplies
            // by the same constant, and then adds the second component's hash.
            return (unchecked(1544339505 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.controlIdValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.functionIdValue);
        }
        public override string ToString()
        {
            // The doubled braces produce literal braces, and a null provider formats with the
            // current culture.
            return string.Format((IFormatProvider)null, "{{ controlId = {0}, functionId = {1} }}", this.controlIdValue, this.functionIdValue);
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 controlIdValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 functionIdValue;
    }
}
#pragma warning restore
