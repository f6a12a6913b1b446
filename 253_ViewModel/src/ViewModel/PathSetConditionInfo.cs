/*
 * Holds two immutable values, exposed as DisplayName and FnName, and defines equality, hashing and
 * a readable string over both, so a pair can serve as a lookup key. EqualityComparer is written
 * with its full namespace because only System and System.Diagnostics are imported.
 */
using System;
using System.Diagnostics;


namespace ViewModel
{
    sealed class PathSetConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public PathSetConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 DisplayName => activeManager;

        public T1 FnName => wrapperSet;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            PathSetConditionInfo<T0, T1> conditionInfo = value as PathSetConditionInfo<T0, T1>;
            // Default comparers use IEquatable<T> when a type implements it, otherwise
            // Object.Equals, and treat two nulls as equal.
            return conditionInfo != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.activeManager, conditionInfo.activeManager) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.wrapperSet, conditionInfo.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Worked case: with both values null, each comparer hash is zero and the result is the
            // seed multiplied by -1521134295.
            return (unchecked(-1521134295 * -1362435054) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ DisplayName = {0}, FnName = {1} }}", new object[2]
            {
        (object) this.activeManager?.ToString(),
        (object) this.wrapperSet?.ToString()
            });
        }
    }
}
