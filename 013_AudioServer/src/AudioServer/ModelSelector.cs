/*
 * Three immutable pair types, each holding two generic values fixed by its constructor and read
 * back through two get-only properties. Each compares by value: two instances are equal only when
 * both are the same closed type and both stored values match under the default equality comparers.
 * Their hash codes and text forms are derived from the same two values, so equal instances always
 * hash alike. The three types share one layout and differ only in property names and in the
 * starting constant of the hash.
 */
namespace AudioServer
{
    /// <summary>
    /// Pair whose first constructor argument is exposed as curIndex and whose second is exposed as
    /// curBlock.
    /// </summary>
    internal sealed class ContextCollection<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        [System.Diagnostics.DebuggerHidden]
        public ContextCollection(T0 queryHeader, T1 currentKeywords)
        {
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }

        /// <summary>
        /// The properties only return the stored fields, so the values can never change after
        /// construction.
        /// </summary>
        public T0 curIndex => queryHeader;
        public T1 curBlock => currentKeywords;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for null input, for any other type and for this type with
            // different type arguments, so Equals is false in all those cases.
            ContextCollection<T0, T1> d = value as ContextCollection<T0, T1>;
            // The default comparers accept null values, so two instances that both hold null in
            // the same position count as equal there.
            return d is not null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(queryHeader, d.queryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(currentKeywords, d.currentKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The starting product is marked unchecked because a constant expression that
            // overflows would not compile; the remaining multiply and add wrap silently in the
            // default unchecked context. The first value is mixed in before the second, so
            // swapping the two values usually changes the hash.
            return (unchecked(390405907 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(currentKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format(null, "{{ curIndex = {0}, curBlock = {1} }}", new object[2]
        {
        (queryHeader != null) ? queryHeader.ToString() : null,
        (currentKeywords != null) ? currentKeywords.ToString() : null
        });
    }

    /// <summary>
    /// Same pair shape, with the first argument exposed as slave and the second as index.
    /// </summary>
    internal sealed class ResourceTable<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        [System.Diagnostics.DebuggerHidden]
        public ResourceTable(T0 queryHeader, T1 currentKeywords)
        {
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }

        public T0 slave => queryHeader;
        public T1 index => currentKeywords;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ResourceTable<T0, T1> d = value as ResourceTable<T0, T1>;
            return d is not null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(queryHeader, d.queryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(currentKeywords, d.currentKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Uses its own starting constant, so it does not share a hash with the other two pair
            // types when they hold the same values.
            return (unchecked(-718961387 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(currentKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format(null, "{{ slave = {0}, index = {1} }}", new object[2]
        {
        (queryHeader != null) ? queryHeader.ToString() : null,
        (currentKeywords != null) ? currentKeywords.ToString() : null
        });
    }

    /// <summary>
    /// Same pair shape, with the first argument exposed as Format and the second as Legends.
    /// </summary>
    internal sealed class DockingPaneFactory<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        [System.Diagnostics.DebuggerHidden]
        public DockingPaneFactory(T0 queryHeader, T1 currentKeywords)
        {
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }

        public T0 Format => queryHeader;
        public T1 Legends => currentKeywords;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DockingPaneFactory<T0, T1> d = value as DockingPaneFactory<T0, T1>;
            // As in the other pairs, a null argument or an instance of another type always makes
            // this false.
            return d is not null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(queryHeader, d.queryHeader) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(currentKeywords, d.currentKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(1509996889 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(currentKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format(null, "{{ Format = {0}, Legends = {1} }}", new object[2]
        {
        (queryHeader != null) ? queryHeader.ToString() : null,
        (currentKeywords != null) ? currentKeywords.ToString() : null
        });
    }
}
