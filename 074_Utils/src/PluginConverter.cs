/*
 * Stores a read-only pair of values whose equality and hash code depend on both parts, so equal
 * pairs collapse together in hash sets and dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    internal sealed class PluginConverter<TFirst, TSecond>
    {
        public PluginConverter(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }
        public TFirst isValid => first;
        public TSecond sequenceNumbers => second;

        public override bool Equals(object value)
        {
            var test = value as PluginConverter<TFirst, TSecond>;
            // A null argument or an object of another type fails the cast and yields false;
            // otherwise both parts must match by default comparers.
            return test != null && EqualityComparer<TFirst>.Default.Equals(first, test.first) && EqualityComparer<TSecond>.Default.Equals(second, test.second);
        }
        public override int GetHashCode() => unchecked((-1932084327 * -1521134295 + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second));
        /// <summary>
        /// Shows both parts labelled by their property names.
        /// </summary>
        public override string ToString() => $"{{ {nameof(isValid)} = {first?.ToString()}, {nameof(sequenceNumbers)} = {second?.ToString()} }}";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TFirst first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TSecond second;
    }
}
