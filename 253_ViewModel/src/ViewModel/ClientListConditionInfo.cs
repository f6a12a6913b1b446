/*
 * Pairs two values under the names n and i, storing them once in the constructor. It overrides
 * equality, hashing and text output so that instances act as composite keys matched on both values
 * in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;



namespace ViewModel
{
    sealed class ClientListConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public ClientListConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 n => activeManager;

        public T1 i => wrapperSet;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ClientListConditionInfo<T0, T1> clientListConditionInfo = value as ClientListConditionInfo<T0, T1>;
            // Both comparisons must hold; the second is skipped when the cast fails or the first
            // values differ.
            return clientListConditionInfo != null && EqualityComparer<T0>.Default.Equals(this.activeManager, clientListConditionInfo.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, clientListConditionInfo.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-1521134295 * 15864393) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Each value is turned to text by its own ToString first, a null value prints as
            // empty, and the doubled braces emit literal braces, for example { n = 3, i = 7 } for
            // the integers 3 and 7.
            return string.Format((IFormatProvider)null, "{{ n = {0}, i = {1} }}", new object[2]
            {
        (object) this.activeManager?.ToString(),
        (object) this.wrapperSet?.ToString()
            });
        }
    }
}
