/*
 * An immutable pair of a DisplayNum value and a Regular value, compared by value so it can act as
 * a dictionary key or set member. Equals and GetHashCode both work on the two fields through the
 * default equality comparers, and ToString prints the fields in braces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.RalneRen
{
    internal sealed class EditorStreamConditionSet<TDisplayNum, TRegular>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TDisplayNum typeData;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TRegular canMake;

        [DebuggerHidden]
        public EditorStreamConditionSet(TDisplayNum typeData, TRegular canMake)
        {
            this.typeData = typeData;
            this.canMake = canMake;
        }

        public TDisplayNum DisplayNum
        {
            get { return typeData; }
        }

        public TRegular Regular
        {
            get { return canMake; }
        }

        [DebuggerHidden]
        public override bool Equals(object o)
        {
            // The as-cast yields null for null or for any other type, including this pair with
            // other type arguments, so all of those compare unequal.
            var other = o as EditorStreamConditionSet<TDisplayNum, TRegular>;
            return
                other != null &&
                EqualityComparer<TDisplayNum>.Default.Equals(typeData, other.typeData) &&
                EqualityComparer<TRegular>.Default.Equals(canMake, other.canMake);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes both field hashes into a fixed seed by multiply-then-add, so pairs that are
            // Equals always hash the same.
            return (unchecked(-1106714880 * -1521134295) + EqualityComparer<TDisplayNum>.Default.GetHashCode(typeData)) * -1521134295 + EqualityComparer<TRegular>.Default.GetHashCode(canMake);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null field becomes a null argument, which string.Format prints as empty, for
            // example "{ DisplayNum = 3, Regular = }".
            return string.Format(
                null,
                "{{ DisplayNum = {0}, Regular = {1} }}",
                this.typeData == null ? null : this.typeData.ToString(),
                this.canMake == null ? null : this.canMake.ToString());
        }
    }
}
