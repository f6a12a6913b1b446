/*
 * Keeps a pair of values, read back through vm and n, that cannot change after construction, and
 * compares instances by content. Two instances match only when the first values are equal and the
 * second values are equal under their default comparers, null included. The hash is built from the
 * same two values, so equal instances always hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    sealed class BookmarkServiceConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public BookmarkServiceConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 vm => activeManager;

        public T1 n => wrapperSet;
    

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            BookmarkServiceConditionInfo<T0, T1> conditionInfo = value as BookmarkServiceConditionInfo<T0, T1>;
            return conditionInfo != null && EqualityComparer<T0>.Default.Equals(this.activeManager, conditionInfo.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, conditionInfo.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed comes before either value, and the first value's hash is multiplied again,
            // so swapping the two values normally changes the result.
            return (unchecked(-1521134295 * 1397949351) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ vm = {0}, n = {1} }}", new object[2]
            {
        (object) this.activeManager?.ToString(),
        (object) this.wrapperSet?.ToString()
            });
        }
    }
}
