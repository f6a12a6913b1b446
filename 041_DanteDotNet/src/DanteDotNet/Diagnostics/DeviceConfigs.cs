using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// An internal class designed to hold a relationship between two
    /// arbitrary classes
    /// </summary>
    /// <typeparam name="T0"> Type of the first item</typeparam>
    /// <typeparam name="T1"> Type of the second item </typeparam>
    internal sealed class DeviceConfigs<T0, T1>
    {
        /// <summary>
        /// Both items are fixed at construction, so the equality and hash code of an instance never
        /// change after it is built.
        /// </summary>
        private readonly T0 first;
        private readonly T1 second;

        /// <summary>
        /// Create a relationship between two classes
        /// </summary>
        /// <param name="first"> The item under the "first" relationship
        /// ( e.g. the parent in parent-child relationship) </param>
        /// <param name="second"> The item under the "second" relationship
        /// ( e.g. the children in children-parent relationship) </param>
        public DeviceConfigs(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }
        /// <summary>
        /// The item under the "first" relationship
        /// ( e.g. the parent in parent-child relationship)
        /// </summary>
        public T0 device
        {
            get
            {
                return first;
            }
        }
        /// <summary>
        /// The item under the "second" relationship
        /// ( e.g. the children in children-parent relationship)
        /// </summary>
        public T1 configs
        {
            get
            {
                return second;
            }
        }
        /// <summary>
        /// Two instances are equal when both of their items are equal.
        /// </summary>
        public override bool Equals(object value)
        {
            // The "as" cast yields null for null or for any other type, including a DeviceConfigs
            // with different type arguments, so those compare unequal.
            var eventArgs = value as DeviceConfigs<T0, T1>;
            // Items are compared with the default comparer, so null items are allowed and two
            // nulls count as equal.
            return eventArgs != null && EqualityComparer<T0>.Default.Equals(this.first, eventArgs.first) && EqualityComparer<T1>.Default.Equals(this.second, eventArgs.second);
        }

        /// <summary>
        /// Combines the hash codes of both items.
        /// </summary>
        public override int GetHashCode()
        {
            // Each item's hash is folded in by multiply-and-add. The unchecked block lets the
            // products wrap around instead of throwing. Null items hash through the default
            // comparer like any other value.
            return (unchecked(-2132329431 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.second));
        }
        /// <summary>
        /// Prints a convenient text representation of the class containing two
        /// items captured in this class
        /// </summary>
        public override string ToString()
        {
            // Doubled braces are literal braces in string.Format, so the output looks like "{
            // device = A, configs = B }".
            string text = "{{ device = {0}, configs = {1} }}";
            object[] array = new object[2];
            // A null item is passed as a null argument, which string.Format writes as empty text.
            array[0] = (this.first != null) ? this.first.ToString() : null;
            array[1] = (this.second != null) ? this.second.ToString() : null;
            return string.Format(null, text, array);
        }
    }
}
