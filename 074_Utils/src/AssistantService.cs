/*
 * Holds two values as an immutable pair that compares by content, so equal pairs match as keys in
 * hash-based collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    internal sealed class AssistantService<TFirst, TSecond>
    {
        public AssistantService(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }
        public TFirst readEvent => first;
        public TSecond fs => second;

        public override bool Equals(object value)
        {
            var test = value as AssistantService<TFirst, TSecond>;
            // The cast fails for null or any other type, giving false; each part is then compared
            // with its type's default equality comparer.
            return test != null && EqualityComparer<TFirst>.Default.Equals(first, test.first) && EqualityComparer<TSecond>.Default.Equals(second, test.second);
        }
        public override int GetHashCode() => unchecked((1205693543 * -1521134295 + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second));
        public override string ToString() => $"{{ {nameof(readEvent)} = {first?.ToString()}, {nameof(fs)} = {second?.ToString()} }}";

        /// <summary>
        /// Hidden from the debugger so only the named properties show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TFirst first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TSecond second;
    }
}
