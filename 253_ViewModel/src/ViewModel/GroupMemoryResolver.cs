/*
 * Bundles a control value and a number value into a read-only pair whose equality depends on its
 * contents. The constructor fills two readonly fields, and the control and number properties
 * expose them. The overrides below compare, hash and print those same two fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ViewModel
{
    internal sealed class GroupMemoryResolver<T0, T1> 
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public GroupMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 control { [DebuggerHidden] get => previousKeywords; }
        public T1 number { [DebuggerHidden] get => urlInstance; }

        [DebuggerHidden]
        public override bool Equals(object value)
            => value is GroupMemoryResolver<T0, T1> that
                && EqualityComparer<T0>.Default.Equals(this.previousKeywords, that.previousKeywords)
                && EqualityComparer<T1>.Default.Equals(this.urlInstance, that.urlInstance);

        [DebuggerHidden]
        public override int GetHashCode()
            => unchecked((1118956140 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance));

        /// <summary>
        /// The doubled braces print as literal braces, and ?. turns a null component into empty
        /// text, so a null control with number 3 prints as { control = , number = 3 }.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
            => $"{{ control = {previousKeywords?.ToString()}, number = {urlInstance?.ToString()} }}";
    }
}
