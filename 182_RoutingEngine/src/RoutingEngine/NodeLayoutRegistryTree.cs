/*
 * Keeps a route and a sourceAddress together as one immutable value. Two instances are equal when
 * both items match under the default comparers, and the hash is built from the same items.
 */
using    System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// An immutable pair of values with value equality.
    /// </summary>
    internal sealed class NodeLayoutRegistryTree<T0, T1>
    {
        /// <summary>
        /// Kept out of the debugger display so the values are inspected through route and
        /// sourceAddress.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item1;

        /// <summary>
        /// Marked DebuggerHidden so stepping through code passes over this constructor.
        /// </summary>
        [DebuggerHidden]
        public NodeLayoutRegistryTree(T0 item0, T1 item1)
        {
            this.item0 = item0;
            this.item1 = item1;
        }

        public T0 route         => item0;
        public T1 sourceAddress => item1;

        [DebuggerHidden]
        public override string ToString()
        {
            // Produces text such as { route = r1, sourceAddress = a2 } for logs and debugging.
            return $"{{ {nameof(route)} = {this.item0}, {nameof(sourceAddress)} = {this.item1} }}";
        }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            var tuple = obj as NodeLayoutRegistryTree<T0, T1>;

            // Null and foreign types fail the cast here, so Equals never dereferences a null
            // tuple.
            if (tuple == null)
                return false;

            if (!System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.item0, tuple.item0))
                return false;

            if (!System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.item1, tuple.item1))
                return false;

            return true;
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            var hash = -2090354983;
            // Combines the item hashes in a fixed order with the same comparers Equals uses, so
            // equal instances hash identically.
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.item0);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.item1);
            return hash;
        }
    }
}
