/*
 * Keeps a redunancyRank value and a cardNumber value as an immutable pair compared by its
 * contents. Both constructor arguments go into readonly fields, and the two properties read them
 * back. Equality, hashing and ToString are built from those fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ViewModel
{
    internal sealed class ToolbarSettingsMemoryResolver<T0, T1> 
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public ToolbarSettingsMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 redunancyRank { [DebuggerHidden] get => previousKeywords; }
        public T1 cardNumber { [DebuggerHidden] get => urlInstance; }

        [DebuggerHidden]
        public override bool Equals(object value)
            => value is ToolbarSettingsMemoryResolver<T0, T1> that
                && EqualityComparer<T0>.Default.Equals(this.previousKeywords, that.previousKeywords)
                && EqualityComparer<T1>.Default.Equals(this.urlInstance, that.urlInstance);

        [DebuggerHidden]
        public override int GetHashCode()
            => unchecked((-219345826 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance));

        /// <summary>
        /// DebuggerHidden on this and the other members makes the debugger step over them. A null
        /// component prints as empty text, for example { redunancyRank = , cardNumber = 7 }.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
            => $"{{ redunancyRank = {previousKeywords?.ToString()}, cardNumber = {urlInstance?.ToString()} }}";
    }
}
