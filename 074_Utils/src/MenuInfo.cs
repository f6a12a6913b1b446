/*
 * Pairs two values immutably and gives the pair value semantics: equality, hash code and text all
 * derive from both parts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    internal sealed class MenuInfo<TFirst, TSecond>
    {
        public MenuInfo(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }
        public TFirst sequenceNumber => first;
        public TSecond rotatedFileStatus => second;

        public override bool Equals(object value)
        {
            var test = value as MenuInfo<TFirst, TSecond>;
            return test != null && EqualityComparer<TFirst>.Default.Equals(first, test.first) && EqualityComparer<TSecond>.Default.Equals(second, test.second);
        }
        /// <summary>
        /// The hash mixes the first part's hash into a fixed seed, then the second's, by
        /// multiply-and-add; unchecked lets the arithmetic wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() => unchecked((1867341365 * -1521134295 + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second));
        /// <summary>
        /// Null parts print as empty text.
        /// </summary>
        public override string ToString() => $"{{ {nameof(sequenceNumber)} = {first?.ToString()}, {nameof(rotatedFileStatus)} = {second?.ToString()} }}";

        /// <summary>
        /// Backing fields are hidden from the debugger view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TFirst first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TSecond second;
    }
}
