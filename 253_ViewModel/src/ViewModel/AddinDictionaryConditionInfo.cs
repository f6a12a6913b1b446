/*
 * Wraps two values fixed at construction and exposes them read-only as redunancyRank and
 * cardNumber, with value semantics: instances are equal when both stored values match in order,
 * the hash mixes both, and ToString prints them by name. Because nothing changes after the
 * constructor, equality and hash stay stable while an instance is a dictionary or set key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    sealed class AddinDictionaryConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public AddinDictionaryConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }
    
        public T0 redunancyRank => activeManager;

        public T1 cardNumber => wrapperSet;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for other types, including this class with different type
            // arguments, so those compare unequal.
            AddinDictionaryConditionInfo<T0, T1> conditionInfo = value as AddinDictionaryConditionInfo<T0, T1>;
            return conditionInfo != null && EqualityComparer<T0>.Default.Equals(this.activeManager, conditionInfo.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, conditionInfo.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Default comparers hash null as zero, so two nulls yield the seed times -1521134295.
            return (unchecked(-1521134295 * -219345826) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ redunancyRank = {0}, cardNumber = {1} }}", new object[2]
            {
        (object) this.activeManager?.ToString(),
        (object) this.wrapperSet?.ToString()
            });
        }
    }
}
