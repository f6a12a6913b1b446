/*
 * Holds a vm value and an n value as an immutable pair with equality by value. The readonly fields
 * set in the constructor are its only state, and every override below reads just those two.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ViewModel
{
    internal sealed class ResourceServiceMemoryResolver<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public ResourceServiceMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 vm { [DebuggerHidden] get => previousKeywords; }
        public T1 n { [DebuggerHidden] get => urlInstance; }

        [DebuggerHidden]
        public override bool Equals(object value)
            => value is ResourceServiceMemoryResolver<T0, T1> that
                && EqualityComparer<T0>.Default.Equals(this.previousKeywords, that.previousKeywords)
                && EqualityComparer<T1>.Default.Equals(this.urlInstance, that.urlInstance);

        /// <summary>
        /// Pairs that Equals treats as equal hash alike, because the same default comparers are
        /// used here as in Equals. The first field is folded in before the second, and unchecked
        /// lets the arithmetic wrap rather than throw.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode()
            => unchecked((1397949351 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance));

        [DebuggerHidden]
        public override string ToString()
            => $"{{ vm = {previousKeywords?.ToString()}, n = {urlInstance?.ToString()} }}";
    }
}
