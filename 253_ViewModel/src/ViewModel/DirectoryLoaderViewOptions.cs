/*
 * Read-only pair of values named vm and n, compared, hashed and printed by content rather than by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    internal sealed class DirectoryLoaderViewOptions<T0, T1>
    {
        [DebuggerHidden]
        public DirectoryLoaderViewOptions(T0 vm, T1 n)
        {
            this.vm = vm;
            this.n = n;
        }

        public T0 vm { get; }
        public T1 n { get; }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as DirectoryLoaderViewOptions<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(vm, other.vm)
                && EqualityComparer<T1>.Default.Equals(n, other.n);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(1812331539 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(vm)) * -1521134295
                + EqualityComparer<T1>.Default.GetHashCode(n);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null part prints as empty text, because the null-conditional call yields null and
            // string.Format renders null as empty. For vm "A" and n null the result is "{ vm = A,
            // n = }". Doubled braces print literal braces.
            return string.Format(null, "{{ vm = {0}, n = {1} }}", vm?.ToString(), n?.ToString());
        }
    }
}
