/*
 * Holds an immutable pair of values of two generic types with value semantics: instances are equal
 * when both stored values match under each type's default comparer, the hash combines both values,
 * and the text form shows both.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace IODevice.ClientControl
{
    internal sealed class ClientServiceConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public ClientServiceConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 classification
        {
            get
            {
                return this.activeManager;
            }
        }

        public T1 handler
        {
            get
            {
                return this.wrapperSet;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ClientServiceConditionInfo<T0, T1> other = value as ClientServiceConditionInfo<T0, T1>;
            // The as-cast yields null for a null argument or any other type, so those compare
            // unequal.
            return other != null && EqualityComparer<T0>.Default.Equals(this.activeManager, other.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, other.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each value's hash is added after multiplying the running total by a fixed constant,
            // so swapping the two values usually changes the result.
            return ((unchecked(-1488854868 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null value is formatted as empty text.
            return string.Format(null, "{{ classification = {0}, handler = {1} }}", new object[] { this.activeManager?.ToString(), this.wrapperSet?.ToString() });
        }
    }
}
