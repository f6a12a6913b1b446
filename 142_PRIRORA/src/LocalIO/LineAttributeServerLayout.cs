/*
 * Holds an immutable pair of values, exposed read-only as output and component, with value-based
 * equality. The constructor sets both fields once and nothing changes them afterwards. Equals and
 * GetHashCode both use each type argument's default equality comparer, so equal instances always
 * hash alike and can serve as dictionary keys.
 */
namespace LocalIO
{
    internal sealed class LineAttributeServerLayout<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger's variable view because the output property already shows this
        /// value.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nextPropStore;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 syncObjectCache;
        [System.Diagnostics.DebuggerHidden]
        public LineAttributeServerLayout(T0 nextPropStore, T1 syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }
        public T0 output
        {
            get
            {
                return this.nextPropStore;
            }
        }
        public T1 component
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
            stringBuilder.Append("{ output = ");
            // The generic value goes to Append as object, so a null member adds nothing, for
            // example { output = , component = 5 }.
            stringBuilder.Append(this.nextPropStore);
            stringBuilder.Append(", component = ");
            stringBuilder.Append(this.syncObjectCache);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            // The as cast gives null for null or any other type, including another class or other
            // type arguments, so those never compare equal.
            LineAttributeServerLayout<T0, T1> connectorServiceLayout = obj as LineAttributeServerLayout<T0, T1>;
            // Default comparers count two nulls as equal, so pairs with matching null members are
            // equal.
            return connectorServiceLayout != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.nextPropStore, connectorServiceLayout.nextPropStore)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.syncObjectCache, connectorServiceLayout.syncObjectCache);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            int num = 1374619226;
            // Each field is folded in as multiplier times the running value plus the field's hash.
            // Because the first hash is multiplied again, swapped values usually hash differently.
            // Overflow wraps under C#'s default unchecked arithmetic.
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.nextPropStore);
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.syncObjectCache);
            return num;
        }
    }
}
