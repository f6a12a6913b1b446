/*
 * Immutable pair of a display name and a function name with value equality. Two instances holding
 * equal parts compare and hash alike, so they can serve as dictionary keys or be matched by
 * content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ViewModel.Properties;

namespace ViewModel
{
    internal sealed class ConnectionInvokerViewOptions<T0, T1>
    {
        [DebuggerHidden]
        public ConnectionInvokerViewOptions(T0 displayName, T1 fnName)
        {
            DisplayName = displayName;
            FnName = fnName;
        }

        public T0 DisplayName { get; }
        public T1 FnName { get; }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as ConnectionInvokerViewOptions<T0, T1>;
            // Because the class is sealed, only an instance with the same type arguments can
            // match. Null or any other object gives false, and two null parts count as equal.
            return other != null
                && EqualityComparer<T0>.Default.Equals(DisplayName, other.DisplayName)
                && EqualityComparer<T1>.Default.Equals(FnName, other.FnName);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(805755834 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(DisplayName)) * -1521134295
                + EqualityComparer<T1>.Default.GetHashCode(FnName);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ DisplayName = {0}, FnName = {1} }}", DisplayName?.ToString(), FnName?.ToString());
        }
    }
}
