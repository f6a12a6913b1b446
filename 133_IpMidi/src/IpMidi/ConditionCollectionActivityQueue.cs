#if !NETSTANDARD1_1
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IpMidi {
    internal sealed class ConditionCollectionActivityQueue<T0, T1> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        [DebuggerHidden]
        public ConditionCollectionActivityQueue(
        T0 queryHeader,
        T1 currentKeywords) {
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }

        public T0 InputDriver {
            get {
                return queryHeader;
            }
        }

        public T1 io {
            get {
                return currentKeywords;
            }
        }

        [DebuggerHidden]
        public override Boolean Equals(Object value) {
            ConditionCollectionActivityQueue<T0, T1> b =
                value as ConditionCollectionActivityQueue<T0, T1>;
            return b != null && EqualityComparer<T0>.Default.Equals(queryHeader, b.queryHeader) && EqualityComparer<T1>.Default.Equals(currentKeywords, b.currentKeywords);
        }

        [DebuggerHidden]
        public override Int32 GetHashCode() {
            return (unchecked(170354296 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(currentKeywords);
        }

        [DebuggerHidden]
        public override String ToString() {
            return String.Format(null, "{{ InputDriver = {0}, io = {1} }}", new Object[] {
                queryHeader != null ? queryHeader.ToString() : null,
                currentKeywords != null ? currentKeywords.ToString() : null});
        }
    }
}
#endif
