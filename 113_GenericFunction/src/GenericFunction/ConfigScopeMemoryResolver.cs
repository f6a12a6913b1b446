/*
 * Immutable pair that exposes two values as left and right, with value equality over both parts, a
 * matching hash code and a readable string form. Both fields are set only in the constructor, so
 * equality and hash stay stable while the stored values stay unchanged.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GenericFunctionLib
{
    internal sealed class ConfigScopeMemoryResolver<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 previousKeywords;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 urlInstance;

        [DebuggerHidden]
        public ConfigScopeMemoryResolver(T0 previousKeywords, T1 urlInstance)
        {
            this.previousKeywords = previousKeywords;
            this.urlInstance = urlInstance;
        }

        public T0 left
        {
            get
            {
                return previousKeywords;
            }
        }

        public T1 right
        {
            get
            {
                return urlInstance;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ConfigScopeMemoryResolver<T0, T1> m = value as ConfigScopeMemoryResolver<T0, T1>;
            // A null argument, or a pair with other type arguments, fails the as cast, so the
            // result is false.
            return m != null && EqualityComparer<T0>.Default.Equals(previousKeywords, m.previousKeywords) && EqualityComparer<T1>.Default.Equals(urlInstance, m.urlInstance);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The same default comparers as Equals feed an ordered seed-and-multiplier mix, so
            // swapping left and right usually changes the hash.
            return unchecked(-1447504999 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(previousKeywords)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(urlInstance);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces emit literal braces, and a null component prints as empty text.
            return string.Format(null, "{{ left = {0}, right = {1} }}", new object[] { previousKeywords?.ToString(), urlInstance?.ToString() });
        }
    }
}
