/*
 * Keeps a port value and an index value as one immutable pair. Both constructor arguments go into
 * readonly fields, which the port and index properties return. Equality, hashing and text output
 * are all computed from those two fields alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ViewModel
{
    internal sealed class EmulatorMemoryResolver<T0, T1> 
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public EmulatorMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 port { [DebuggerHidden] get => previousKeywords; }
        public T1 index { [DebuggerHidden] get => urlInstance; }

        [DebuggerHidden]
        public override bool Equals(object value)
            => value is EmulatorMemoryResolver<T0, T1> that
                && EqualityComparer<T0>.Default.Equals(this.previousKeywords, that.previousKeywords)
                && EqualityComparer<T1>.Default.Equals(this.urlInstance, that.urlInstance);

        /// <summary>
        /// The seed is multiplied and each component's hash is added in turn, first field before
        /// second, so swapping the two values usually changes the result. Unchecked lets the
        /// products wrap on overflow instead of throwing in a checked build.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode()
            => unchecked((1140971625 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance));

        [DebuggerHidden]
        public override string ToString()
            => $"{{ port = {previousKeywords?.ToString()}, index = {urlInstance?.ToString()} }}";
    }
}
