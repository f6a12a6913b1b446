/*
 * Bundles two values set once by the constructor, readable as control and number, into an object
 * with content-based Equals and GetHashCode and a ToString listing both by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    sealed class ServerServiceConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public ServerServiceConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 control => activeManager;

        public T1 number => wrapperSet;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ServerServiceConditionInfo<T0, T1> conditionInfo = value as ServerServiceConditionInfo<T0, T1>;
            // Order matters: a pair is equal only to one holding the same first value first and
            // the same second value second.
            return conditionInfo != null && EqualityComparer<T0>.Default.Equals(this.activeManager, conditionInfo.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, conditionInfo.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The inner product is a constant, so unchecked lets it wrap at compile time instead
            // of failing to compile; the per-value arithmetic after it runs in the project's
            // overflow context.
            return (unchecked(-1521134295 * 1118956140) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ control = {0}, number = {1} }}", new object[2]
            {
        (object) this.activeManager?.ToString(),
        (object) this.wrapperSet?.ToString()
            });
        }
    }
}
