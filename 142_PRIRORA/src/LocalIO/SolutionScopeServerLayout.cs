/*
 * Holds an immutable pair of values under the property names slot and adc, with equality and
 * hashing based on the held values. Both fields are written only by the constructor. Equals checks
 * each field with its type's default comparer, and GetHashCode folds the same comparers' hashes in
 * the same order, which keeps the two consistent. ToString formats both for display.
 */
namespace LocalIO
{
    internal sealed class SolutionScopeServerLayout<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger's variable view because the slot property shows the same value.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nextPropStore;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 syncObjectCache;
        [System.Diagnostics.DebuggerHidden]
        public SolutionScopeServerLayout(T0 nextPropStore, T1 syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }
        public T0 slot
        {
            get
            {
                return this.nextPropStore;
            }
        }
        public T1 adc
        {
            get
            {
                return this.syncObjectCache;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("{ slot = ");
            // Null members append nothing, which gives text like { slot = , adc = 3 }.
            stringBuilder.Append(this.nextPropStore);
            stringBuilder.Append(", adc = ");
            stringBuilder.Append(this.syncObjectCache);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            // The cast fails for null, for other classes and for other type arguments, so only a
            // pair of this exact type can be equal.
            SolutionScopeServerLayout<T0, T1> scopemodeServiceLayout = obj as SolutionScopeServerLayout<T0, T1>;
            // Evaluation short-circuits, so the second field is compared only when the first
            // matches. Two nulls count as equal.
            return scopemodeServiceLayout != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.nextPropStore, scopemodeServiceLayout.nextPropStore)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.syncObjectCache, scopemodeServiceLayout.syncObjectCache);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            int num = -507652157;
            // Multiplies the running value and adds the field's hash, so swapped values usually
            // give a different result. Overflow wraps under C#'s default unchecked arithmetic.
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.nextPropStore);
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.syncObjectCache);
            return num;
        }
    }
}
