/*
 * An immutable pair with value equality, exposing its two values as orig and dupe. Equals and
 * GetHashCode use the default equality comparer of each type argument, and ToString renders "{
 * orig = a, dupe = b }", with null values left empty.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace EventManagement
{
    internal sealed class LineActivityQueue<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        [DebuggerHidden]
        public LineActivityQueue(T0 queryHeader, T1 currentKeywords)
        {
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }

        public T0 orig => queryHeader;

        public T1 dupe => currentKeywords;

        [DebuggerHidden]
        public override bool Equals(object value) => value is LineActivityQueue<T0, T1> e && EqualityComparer<T0>.Default.Equals(queryHeader, e.queryHeader) && EqualityComparer<T1>.Default.Equals(currentKeywords, e.currentKeywords);

        /// <summary>
        /// Multiplies a fixed seed by the constant and adds the first hash, then multiplies again
        /// and adds the second; unchecked lets overflow wrap instead of throwing.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode() => (unchecked((1816018471 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(currentKeywords);

        [DebuggerHidden]
        public override string ToString() => string.Format(null, "{{ orig = {0}, dupe = {1} }}", new object[] { queryHeader != null ? queryHeader.ToString() : null, currentKeywords != null ? currentKeywords.ToString() : null });
    }
}
