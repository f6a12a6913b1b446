/*
 * Immutable port and index pair whose equality, hash and text all come from both values, letting
 * instances act as lookup keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    internal sealed class DirectoryFactoryViewOptions<T0, T1>
    {
        [DebuggerHidden]
        public DirectoryFactoryViewOptions(T0 port, T1 index)
        {
            this.port = port;
            this.index = index;
        }

        public T0 port { get; }
        public T1 index { get; }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as DirectoryFactoryViewOptions<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(port, other.port)
                && EqualityComparer<T1>.Default.Equals(index, other.index);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed product, then multiplies by a constant and adds each part's
            // hash. A null part contributes zero, so equal pairs hash alike. The constant product
            // needs unchecked because it overflows int at compile time.
            return (unchecked(-1249147109 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(port)) * -1521134295
                + EqualityComparer<T1>.Default.GetHashCode(index);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ port = {0}, index = {1} }}", port?.ToString(), index?.ToString());
        }
    }
}
