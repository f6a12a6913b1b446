/*
 * An immutable generic pair with value equality, hash code and ToString over both values, in the
 * style of an anonymous type. xElement returns currentData and attribute returns lockEnabled, so
 * each property name differs from the field it exposes.
 */
using System.Collections.Generic;

namespace SystemStartSequencer
{
    sealed class SelectionService<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 currentData;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 lockEnabled;

        [System.Diagnostics.DebuggerHidden]
        public SelectionService(T0 currentData, T1 lockEnabled)
        {
            this.currentData = currentData;
            this.lockEnabled = lockEnabled;
        }
        public T0 xElement
        {
            get
            {
                return this.currentData;
            }
        }
        public T1 attribute
        {
            get
            {
                return this.lockEnabled;
            }
        }
        /// <summary>
        /// Only an instance of the exact same closed generic type can compare equal. Null or any
        /// other type gives false, and each value is compared with its default EqualityComparer.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            SelectionService<T0, T1> e = value as SelectionService<T0, T1>;
            return e != null && EqualityComparer<T0>.Default.Equals(this.currentData, e.currentData) && EqualityComparer<T1>.Default.Equals(this.lockEnabled, e.lockEnabled);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes a fixed seed with each value's hash using the multiplier -1521134295.
            // unchecked lets the constant product wrap around, and the remaining arithmetic wraps
            // too unless the build enables checked arithmetic.
            return (unchecked(976970602 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.currentData)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lockEnabled);
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, so the output looks like "{ xElement = a,
            // attribute = 1 }". The null provider formats with the current culture.
            return string.Format(null, "{{ xElement = {0}, attribute = {1} }}", new object[]
            {
                this.currentData,
                this.lockEnabled
            });
        }
    }
}
