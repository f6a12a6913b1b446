/*
 * Represents an immutable two-value record read through s and io. Equals, GetHashCode and ToString
 * all work from both stored values, and the debugger attributes hide the backing fields and keep
 * the debugger from stepping into these members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    sealed class ToolboxAttributeConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public ToolboxAttributeConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 s => activeManager;

        public T1 io => wrapperSet;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ToolboxAttributeConditionInfo<T0, T1> conditionInfo = value as ToolboxAttributeConditionInfo<T0, T1>;
            return conditionInfo != null && EqualityComparer<T0>.Default.Equals(this.activeManager, conditionInfo.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, conditionInfo.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The first value's hash is added to the seed and scaled before the second is added,
            // spreading both into one int.
            return (unchecked(-1521134295 * 456124847) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Values are converted with their parameterless ToString before formatting, so any
            // culture effects come from those calls; a null value prints as empty.
            return string.Format((IFormatProvider)null, "{{ s = {0}, io = {1} }}", new object[2]
            {
        (object) this.activeManager?.ToString(),
        (object) this.wrapperSet?.ToString()
            });
        }
    }
}
