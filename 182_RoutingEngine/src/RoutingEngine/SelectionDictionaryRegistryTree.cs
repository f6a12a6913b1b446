/*
 * Pairs an objectToAssign with a terminalSlotNumber in an immutable object. Value-based Equals and
 * GetHashCode let instances serve as keys: matching items give equal objects and equal hashes.
 */
using    System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// An immutable pair of values with value equality.
    /// </summary>
    internal sealed class SelectionDictionaryRegistryTree<T0, T1>
    {
        /// <summary>
        /// Suppressed in the debugger so only the two public properties are listed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item1;

        /// <summary>
        /// The debugger steps over this constructor, which only stores the two items.
        /// </summary>
        [DebuggerHidden]
        public SelectionDictionaryRegistryTree(T0 item0, T1 item1)
        {
            this.item0 = item0;
            this.item1 = item1;
        }

        public T0 objectToAssign => item0;
        public T1 terminalSlotNumber => item1;

        [DebuggerHidden]
        public override string ToString()
        {
            // Braces are escaped, giving output such as { objectToAssign = o, terminalSlotNumber =
            // 2 }.
            return $"{{ {nameof(objectToAssign)} = {this.item0}, {nameof(terminalSlotNumber)} = {this.item1} }}";
        }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            var tuple = obj as SelectionDictionaryRegistryTree<T0, T1>;

            if (tuple == null)
                return false;

            // Both items must match under their type's default comparer, and the first mismatch
            // returns false.
            if (!System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.item0, tuple.item0))
                return false;

            if (!System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.item1, tuple.item1))
                return false;

            return true;
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            var hash = 445072106;
            // Hashing follows the same items and comparers as Equals, so objects that compare
            // equal always share a hash.
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.item0);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.item1);
            return hash;
        }
    }
}
