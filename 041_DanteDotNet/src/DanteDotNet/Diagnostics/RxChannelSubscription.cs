using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// An internal class designed to hold a relationship between two
    /// arbitrary classes
    /// </summary>
    /// <typeparam name="T0"> Type of the first item</typeparam>
    /// <typeparam name="T1"> Type of the second item </typeparam>
    internal sealed class RxChannelSubscription<T0, T1>
    {
        /// <summary>
        /// Both items are fixed at construction, so equality and the hash code stay stable while
        /// the instance is a dictionary key or set member.
        /// </summary>
        private readonly T0 first;
        private readonly T1 second;

        /// <summary>
        /// Create a relationship between two classes
        /// </summary>
        /// <param name="rxChannel"> The receive channel </param>
        /// <param name="subscription"> The subscription </param>
        public RxChannelSubscription(T0 rxChannel, T1 subscription)
        {
            this.first = rxChannel;
            this.second = subscription;
        }
        /// <summary>
        /// The item under the "first" relationship
        /// ( e.g. the parent in parent-child relationship)
        /// </summary>
        public T0 rxChannel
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
        public T1 subscription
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
            // Null or an object of another type, including other type arguments, makes the cast
            // yield null, and Equals then returns false.
            var eventArgs = value as RxChannelSubscription<T0, T1>;
            return eventArgs != null && EqualityComparer<T0>.Default.Equals(this.first, eventArgs.first) && EqualityComparer<T1>.Default.Equals(this.second, eventArgs.second);
        }
        /// <summary>
        /// Combines the hash codes of both items.
        /// </summary>
        public override int GetHashCode()
        {
            // The seed differs from DeviceConfigs, but the item hashes are combined the same way.
            // Unchecked arithmetic lets overflow wrap instead of throwing.
            return (unchecked(-1538211788 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.second));
        }
        /// <summary>
        /// Prints a convenient text representation of the class containing two
        /// items captured in this class
        /// </summary>
        public override string ToString()
        {
            // Doubled braces give literal braces, for example "{ rxChannel = 3, subscription = X
            // }".
            string text = "{{ rxChannel = {0}, subscription = {1} }}";
            object[] array = new object[2];
            // A null item is formatted as empty text rather than throwing.
            array[0] = (this.first != null) ? this.first.ToString() : null;
            array[1] = (this.second != null) ? this.second.ToString() : null;
            return string.Format(null, text, array);
        }
    }

}
