/*
 * Immutable pair of two values of any types, exposed through read-only properties, with
 * value-based equality, a hash code combined from both components, and a readable string form.
 */
using System;

#pragma warning disable
namespace PRIRORA.AssignerGroups
{
    internal sealed class ActivatorSettings<T0, T1>
    {
        public ActivatorSettings(T0 containedControlGroup, T1 containedFunctionGroup)
        {
            this.containedControlGroupValue = containedControlGroup;
            this.containedFunctionGroupValue = containedFunctionGroup;
        }
        public T0 containedControlGroup
        {
            get
            {
                return this.containedControlGroupValue;
            }
        }
        public T1 containedFunctionGroup
        {
            get
            {
                return this.containedFunctionGroupValue;
            }
        }
        /// <summary>
        /// The class is sealed, so the as cast succeeds only for the same closed generic type. Null
        /// or any other type gives false, and each component is compared with
        /// EqualityComparer&lt;T&gt;.Default, so two null components count as equal.
        /// </summary>
        public override bool Equals(object value)
        {
            ActivatorSettings<T0, T1> activatorSettings = value as ActivatorSettings<T0, T1>;
            return activatorSettings != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.containedControlGroupValue, activatorSettings.containedControlGroupValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.containedFunctionGroupValue, activatorSettings.containedFunctionGroupValue);
        }
        public override int GetHashCode()
        {
            // The hash starts from a fixed seed product, adds the first component's hash,
            // multiplies by the same constant and adds the second's. Because of this, swapping the
            // components usually changes the result.
            return (unchecked(-784656359 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.containedControlGroupValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.containedFunctionGroupValue);
        }
        public override string ToString()
        {
            // The doubled braces produce literal braces, and a null format provider formats the
            // values with the current culture.
            return string.Format((IFormatProvider)null, "{{ containedControlGroup = {0}, containedFunctionGroup = {1} }}", this.containedControlGroupValue, this.containedFunctionGroupValue);
        }
        /// <summary>
        /// Both backing fields are hidden from the debugger, so only the two properties appear
        /// there.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 containedControlGroupValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 containedFunctionGroupValue;
    }
}
#pragma warning restore
