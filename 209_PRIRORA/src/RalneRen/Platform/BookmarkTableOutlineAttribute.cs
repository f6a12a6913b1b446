/*
 * Immutable holder for three values of any type. Equality, hash code and text form come only from
 * the three fields, so two instances with equal fields compare equal and hash alike.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace PRIRORA.RalneRen.Platform
{
    internal sealed class BookmarkTableOutlineAttribute<T0, T1, T2>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 item3;

        /// <summary>
        /// Stores the arguments as given, with no null checks, so any field may be null when its
        /// type allows it.
        /// </summary>
        [DebuggerHidden]
        public BookmarkTableOutlineAttribute(T0 lockCache, T1 lastLog, T2 userDataMap)
        {
            this.item1 = lockCache;
            this.item2 = lastLog;
            this.item3 = userDataMap;
        }

        public T0 typeData => this.item1;

        public T1 canMake => this.item2;

        public T2 numBlocks => this.item3;

        /// <summary>
        /// Returns false for null or for an object of another closed generic type. Each field is
        /// compared with its type's default comparer, which treats two nulls as equal.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as BookmarkTableOutlineAttribute<T0, T1, T2>;

            return other != null &&
                   EqualityComparer<T0>.Default.Equals(this.item1, other.item1) &&
                   EqualityComparer<T1>.Default.Equals(this.item2, other.item2) &&
                   EqualityComparer<T2>.Default.Equals(this.item3, other.item3);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds the field hashes in order by multiply-then-add, so swapping two field values
            // usually changes the result.
            int hash = unchecked(-115141738 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.item1));
            hash = (hash * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.item2);
            return (hash * -1521134295) + EqualityComparer<T2>.Default.GetHashCode(this.item3);
        }

        /// <summary>
        /// A null field prints as nothing, e.g. fields 1, null and "x" give "{ typeData = 1,
        /// canMake = , numBlocks = x }".
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ typeData = {0}, canMake = {1}, numBlocks = {2} }}", this.item1?.ToString(),
                                       this.item2?.ToString(),
                                       this.item3?.ToString());
        }
    }
}
