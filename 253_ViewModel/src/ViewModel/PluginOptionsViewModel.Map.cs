/*
 * Read-only pair of values n and i with content-based equality, hashing and text, usable as a key
 * that matches only when both values match.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    internal sealed class PluginOptionsViewOptions<T0, T1>
    {
        [DebuggerHidden]
        public PluginOptionsViewOptions(T0 n, T1 i)
        {
            this.n = n;
            this.i = i;
        }

        public T0 n { get; }
        public T1 i { get; }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as PluginOptionsViewOptions<T0, T1>;
            // Parts are compared in order with short-circuiting, so i is examined only when n
            // already matches. EqualityComparer Default uses IEquatable where the type provides
            // it.
            return other != null
                && EqualityComparer<T0>.Default.Equals(n, other.n)
                && EqualityComparer<T1>.Default.Equals(i, other.i);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-304081485 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(n)) * -1521134295
                + EqualityComparer<T1>.Default.GetHashCode(i);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ n = {0}, i = {1} }}", n?.ToString(), i?.ToString());
        }
    }
}
