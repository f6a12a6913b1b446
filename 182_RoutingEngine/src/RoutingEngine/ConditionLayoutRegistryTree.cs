/*
 * Holds two values fixed at construction and exposes them as destLeg and sourceLegs. Equals and
 * GetHashCode both use the default equality comparers of T0 and T1, so equal pairs behave as one
 * key in a dictionary or set.
 */
using    System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// An immutable pair of values with value equality.
    /// </summary>
    internal sealed class ConditionLayoutRegistryTree<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger so each value shows once, through its property rather than its
        /// backing field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item1;

        [DebuggerHidden]
        public ConditionLayoutRegistryTree(T0 item0, T1 item1)
        {
            this.item0 = item0;
            this.item1 = item1;
        }

        public T0 destLeg    => item0;
        public T1 sourceLegs => item1;

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces are literal braces, so a pair (3, "x") prints as { destLeg = 3,
            // sourceLegs = x }.
            return $"{{ {nameof(destLeg)} = {this.item0}, {nameof(sourceLegs)} = {this.item1} }}";
        }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            var tuple = obj as ConditionLayoutRegistryTree<T0, T1>;

            // A null argument, an object of another type, or a pair with different T0/T1 type
            // arguments all fail the as cast and compare unequal.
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
            var hash = 1758538730;
            // Hashes with the same comparers that Equals uses, so two equal pairs always produce
            // the same hash.
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.item0);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.item1);
            return hash;
        }
    }
}
