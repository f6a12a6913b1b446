/*
 * Wraps two values in an immutable pair compared by value. The constructor stores both arguments
 * in readonly fields, and s and io read them back. Equals, GetHashCode and ToString all work from
 * those same two fields, so pairs built from equal arguments compare equal and hash alike, which
 * lets them serve as dictionary or set keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ViewModel
{
    internal sealed class ClientLayoutMemoryResolver<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public ClientLayoutMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 s { [DebuggerHidden] get => previousKeywords; }
        public T1 io { [DebuggerHidden] get => urlInstance; }

        /// <summary>
        /// The is pattern fails on null and on any other class, even one holding the same two
        /// values, so both cases return false.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
            => value is ClientLayoutMemoryResolver<T0, T1> that
                && EqualityComparer<T0>.Default.Equals(this.previousKeywords, that.previousKeywords)
                && EqualityComparer<T1>.Default.Equals(this.urlInstance, that.urlInstance);

        [DebuggerHidden]
        public override int GetHashCode()
            => unchecked((456124847 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance));

        [DebuggerHidden]
        public override string ToString()
            => $"{{ s = {previousKeywords?.ToString()}, io = {urlInstance?.ToString()} }}";
    }
}
