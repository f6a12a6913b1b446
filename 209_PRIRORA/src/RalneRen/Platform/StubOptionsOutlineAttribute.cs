/*
 * Immutable pair of two values of any type whose equality, hash code and text form depend only on
 * the two fields. Two instances holding equal values are interchangeable as dictionary or set
 * keys.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace PRIRORA.RalneRen.Platform
{
    internal sealed class StubOptionsOutlineAttribute<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item2;

        [DebuggerHidden]
        public StubOptionsOutlineAttribute(T0 lockCache, T1 lastLog)
        {
            this.item1 = lockCache;
            this.item2 = lastLog;
        }

        public T0 DisplayNum => this.item1;

        public T1 Regular => this.item2;

        /// <summary>
        /// Returns false for null or for another closed generic type. Fields are compared with
        /// their default comparers, so matching nulls count as equal.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as StubOptionsOutlineAttribute<T0, T1>;

            return other != null &&
                   EqualityComparer<T0>.Default.Equals(this.item1, other.item1) &&
                   EqualityComparer<T1>.Default.Equals(this.item2, other.item2);
        }

        /// <summary>
        /// Seeds with the first field's hash, then multiplies and adds the second, so swapping the
        /// two values usually changes the hash.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            int hash = unchecked(-1106714880 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.item1));
            return (hash * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.item2);
        }

        /// <summary>
        /// Null fields print as nothing, e.g. fields 3 and null give "{ DisplayNum = 3, Regular =
        /// }".
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ DisplayNum = {0}, Regular = {1} }}", this.item1?.ToString(), this.item2?.ToString());
        }
    }
}
