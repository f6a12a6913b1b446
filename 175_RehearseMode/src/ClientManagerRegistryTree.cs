/*
 * Holds two read-only values of any types, fixed at construction and exposed through s and i, with
 * value equality. Two instances are equal when both items match under their types' default
 * equality comparers, and the hash code combines both items so that equal instances hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RehearseMode
{
    /// <summary>
    /// A pair of two values.
    /// </summary>
    /// <typeparam name="T0">First item type.</typeparam>
    /// <typeparam name="T1">Second item type.</typeparam>
    internal sealed class ClientManagerRegistryTree<T0, T1>
    {
        private readonly T0 first;
        private readonly T1 second;
        public ClientManagerRegistryTree(T0 urlList, T1 cancelInitialized)
        {
          this.first = urlList;
          this.second = cancelInitialized;
        }

        public T0 s { get { return first; } }
        public T1 i { get { return second; } }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("{ s = ");
            builder.Append(first);
            builder.Append(", i = ");
            builder.Append(second);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            var that = value as ClientManagerRegistryTree<T0, T1>;
            // A null argument or an object of another type, including a pair with different type
            // arguments, yields false, while two null items compare equal to each other.
            return that != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, that.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, that.second);
        }

        public override int GetHashCode()
        {
            var hashCode = -694074217;
            // Each step multiplies the running value and adds one item's hash, so swapping the two
            // items generally changes the result; overflow wraps in the default unchecked context.
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
            return hashCode;
        }
    }
}
