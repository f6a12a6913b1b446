/*
 * Stores two values as an immutable pair with value equality. n returns the first constructor
 * argument and i the second, and Equals, GetHashCode and ToString read only these two readonly
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ViewModel
{
    internal sealed class LineListMemoryResolver<T0, T1> 
    {
        /// <summary>
        /// Hidden from the debugger's variable view, so the pair shows through n and i only. Being
        /// readonly, neither field can be reassigned after the constructor, so an instance used as
        /// a key cannot be pointed at other values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public LineListMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 n { [DebuggerHidden] get => previousKeywords; }
        public T1 i { [DebuggerHidden] get => urlInstance; }

        [DebuggerHidden]
        public override bool Equals(object value)
            => value is LineListMemoryResolver<T0, T1> that
                && EqualityComparer<T0>.Default.Equals(this.previousKeywords, that.previousKeywords)
                && EqualityComparer<T1>.Default.Equals(this.urlInstance, that.urlInstance);

        [DebuggerHidden]
        public override int GetHashCode()
            => unchecked((15864393 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance));

        [DebuggerHidden]
        public override string ToString()
            => $"{{ n = {previousKeywords?.ToString()}, i = {urlInstance?.ToString()} }}";
    }
}
