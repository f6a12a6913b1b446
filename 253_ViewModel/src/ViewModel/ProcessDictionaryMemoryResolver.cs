/*
 * Pairs a DisplayName value with an FnName value in an immutable object compared by its contents.
 * The constructor sets two readonly fields, and the two properties return them. The overrides
 * derive equality, a hash code and a readable string from those fields only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ViewModel
{
    internal sealed class ProcessDictionaryMemoryResolver<T0, T1> 
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public ProcessDictionaryMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 DisplayName { [DebuggerHidden] get => previousKeywords; }
        public T1 FnName { [DebuggerHidden] get => urlInstance; }

        /// <summary>
        /// Each component is compared with its type's default equality comparer, which accepts
        /// null. Two pairs whose DisplayName values are both null can therefore still be equal when
        /// their FnName values match.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
            => value is ProcessDictionaryMemoryResolver<T0, T1> that
                && EqualityComparer<T0>.Default.Equals(this.previousKeywords, that.previousKeywords)
                && EqualityComparer<T1>.Default.Equals(this.urlInstance, that.urlInstance);

        [DebuggerHidden]
        public override int GetHashCode()
            => unchecked((-1362435054 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance));

        [DebuggerHidden]
        public override string ToString()
            => $"{{ DisplayName = {previousKeywords?.ToString()}, FnName = {urlInstance?.ToString()} }}";
    }
}
