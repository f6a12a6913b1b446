/*
 * Stores a Route and a Result value that cannot change after construction. Equality and hashing
 * compare both items through EqualityComparer<T>.Default, so two instances with equal items count
 * as the same key in hashed collections.
 */
using    System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// An immutable pair of values with value equality.
    /// </summary>
    internal sealed class ImageCollectionRegistryTree<T0, T1>
    {
        /// <summary>
        /// The debugger shows the Route and Result properties instead of these private fields.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item1;

        [DebuggerHidden]
        public ImageCollectionRegistryTree(T0 item0, T1 item1)
        {
            this.item0 = item0;
            this.item1 = item1;
        }

        public T0 Route => item0;
        public T1 Result => item1;

        [DebuggerHidden]
        public override string ToString()
        {
            // The interpolation names each property via nameof, so renaming a property keeps the
            // printed labels in step.
            return $"{{ {nameof(Route)} = {this.item0}, {nameof(Result)} = {this.item1} }}";
        }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            var tuple = obj as ImageCollectionRegistryTree<T0, T1>;

            // An argument that is null or is not this exact generic pair type compares unequal.
            if (tuple == null)
                return false;

            // Item0 is compared first, and a mismatch there stops the comparison before item1 is
            // checked.
            if (!System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.item0, tuple.item0))
                return false;

            if (!System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.item1, tuple.item1))
                return false;

            return true;
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            var hash = -2066682315;
            // Each step multiplies the running hash and then adds the next item's hash. This keeps
            // the result consistent with Equals, which compares the same two items.
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.item0);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.item1);
            return hash;
        }
    }
}
