/*
 * Captures two caller-typed values in read-only fields, exposed as port and index, and makes
 * instances compare, hash and print by those values rather than by reference, so equal contents
 * make equal keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    sealed class RegistryLayoutConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [DebuggerHidden]
        public RegistryLayoutConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 port => activeManager;

        public T1 index => wrapperSet;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            RegistryLayoutConditionInfo<T0, T1> conditionInfo = value as RegistryLayoutConditionInfo<T0, T1>;
            // Because the class is sealed, the as cast matches only this exact closed type, which
            // keeps Equals symmetric.
            return conditionInfo != null && EqualityComparer<T0>.Default.Equals(this.activeManager, conditionInfo.activeManager) && EqualityComparer<T1>.Default.Equals(this.wrapperSet, conditionInfo.wrapperSet);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Equal instances give equal hashes because both parts come from the same default
            // comparers that Equals uses; unequal instances may still collide.
            return (unchecked(-1521134295 * 1140971625) + EqualityComparer<T0>.Default.GetHashCode(this.activeManager)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperSet);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format((IFormatProvider) null, "{{ port = {0}, index = {1} }}", new object[2]
            {
        (object) this.activeManager?.ToString(),
        (object) this.wrapperSet?.ToString()
            });
        }
    }
}
