/*
 * Holds an immutable pair of values, exposed read-only as input and component, and compares
 * instances by the values they hold. Both fields are set only in the constructor. Equals and
 * GetHashCode rely on the same default comparer for each type argument, so they stay consistent,
 * and ToString prints both values for display.
 */
namespace LocalIO
{
    internal sealed class PackageDesignerServerLayout<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nextPropStore;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 syncObjectCache;

        /// <summary>
        /// Stores both values as given. Nulls are allowed when the type arguments permit them.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public PackageDesignerServerLayout(T0 nextPropStore, T1 syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }

        public T0 input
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
            System.Text.StringBuilder value = new System.Text.StringBuilder();
            value.Append("{ input = ");
            // A null member appends nothing and leaves, for example, { input = , component = x }.
            value.Append(this.nextPropStore);
            value.Append(", component = ");
            value.Append(this.syncObjectCache);
            value.Append(" }");
            return value.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            // A null argument or an object of any other type, such as a sibling pair class with
            // equal values, yields null here and so compares unequal.
            PackageDesignerServerLayout<T0, T1> recopies = obj as PackageDesignerServerLayout<T0, T1>;
            // Member-wise comparison with the default comparers treats two null members as equal.
            return recopies != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.nextPropStore, recopies.nextPropStore)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.syncObjectCache, recopies.syncObjectCache);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The starting value differs from the sibling pair classes, but instances of different
            // classes never compare equal anyway.
            int num = -817568894;
            // Combines each field as multiplier times the running value plus the field hash, so
            // field order affects the result. Products that overflow wrap in C#'s default
            // unchecked context.
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.nextPropStore);
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.syncObjectCache);
            return num;
        }
    }
}
