/*
 * Bundles four values of independent generic types, available as Name, Legends, Section1 and
 * Section2, into an immutable object with content-based equality. The constructor assigns all four
 * read-only fields once, and the getters return them unchanged. Equals compares the fields in
 * order, GetHashCode folds their hashes in that same order, and ToString lists them. Any new
 * member must therefore be threaded through all three methods to keep equality and hashing
 * consistent.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class DialogLayout<T0, T1, T2, T3>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 syncObjectLength;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T3 activeKeywords;

        /// <summary>
        /// Arguments map by position: the first becomes Name, the second Legends, the third
        /// Section1 and the fourth Section2. Nothing is validated, so null is accepted for any
        /// reference type.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public DialogLayout(T0 nameToken, T1 reasonCount, T2 syncObjectLength, T3 activeKeywords)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
            this.syncObjectLength = syncObjectLength;
            this.activeKeywords = activeKeywords;
        }

        public T0 Name
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 Legends
        {
            get
            {
                return this.reasonCount;
            }
        }

        public T2 Section1
        {
            get
            {
                return this.syncObjectLength;
            }
        }

        public T3 Section2
        {
            get
            {
                return this.activeKeywords;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DialogLayout<T0, T1, T2, T3> other = value as DialogLayout<T0, T1, T2, T3>;
            // Short-circuits from left to right, so if Name differs, Legends and both sections are
            // never compared.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount) && EqualityComparer<T2>.Default.Equals(this.syncObjectLength, other.syncObjectLength) && EqualityComparer<T3>.Default.Equals(this.activeKeywords, other.activeKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Four nested multiply-and-add steps over a fixed seed. Because equal members give
            // equal member hashes, equal instances always produce the same result here.
            return (((unchecked(-481326444 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.syncObjectLength)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.activeKeywords);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ Name = {0}, Legends = {1}, Section1 = {2}, Section2 = {3} }}";
            object[] values = new object[4];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            T2 third = this.syncObjectLength;
            values[2] = (object)third != null ? third.ToString() : null;
            T3 fourth = this.activeKeywords;
            // A null Section2 is passed as null, which string.Format renders as nothing between
            // "Section2 = " and the closing brace.
            values[3] = (object)fourth != null ? fourth.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
