/*
 * Read-only pair of values s and io, compared, hashed and printed by value, so equal pairs are
 * interchangeable as keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    internal sealed class ViewHelperViewOptions<T0, T1>
    {
        /// <summary>
        /// DebuggerHidden keeps the debugger from stepping into or stopping in this constructor and
        /// the overrides below.
        /// </summary>
        [DebuggerHidden]
        public ViewHelperViewOptions(T0 s, T1 io)
        {
            this.s = s;
            this.io = io;
        }

        public T0 s { get; }
        public T1 io { get; }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as ViewHelperViewOptions<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(s, other.s)
                && EqualityComparer<T1>.Default.Equals(io, other.io);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // A pair with both parts null hashes to the seed product multiplied once more by the
            // constant, since the default comparer gives zero for null.
            return (unchecked(1088769773 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(s)) * -1521134295
                + EqualityComparer<T1>.Default.GetHashCode(io);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ s = {0}, io = {1} }}", s?.ToString(), io?.ToString());
        }
    }
}
