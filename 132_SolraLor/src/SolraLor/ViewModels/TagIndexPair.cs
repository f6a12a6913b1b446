/*
 * Immutable pairing of a tag with an index whose equality, hash and text form depend only on those
 * two values, so two pairs built from equal values behave as the same key.
 */
using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    sealed class TagIndexPair<T0, T1>
    {
        private readonly T0 tagValue;
        private readonly T1 iValue;

        public TagIndexPair(T0 tag, T1 i)
        {
            this.tagValue = tag;
            this.iValue = i;
        }

        public T0 tag { get { return this.tagValue; } }
        public T1 i { get { return this.iValue; } }

        public override bool Equals(object value)
        {
            var other = value as TagIndexPair<T0, T1>;
            return other != null && EqualityComparer<T0>.Default.Equals(this.tagValue, other.tagValue) && EqualityComparer<T1>.Default.Equals(this.iValue, other.iValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply-and-add wrap on overflow instead of throwing; equal
                // pairs give equal field hashes and so the same result.
                return (1202560841 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.tagValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.iValue);
            }
        }

        public override string ToString()
        {
            // A null field prints as empty, so tag null and i 2 give { tag = , i = 2 }.
            return string.Format("{{ tag = {0}, i = {1} }}", this.tagValue?.ToString(), this.iValue?.ToString());
        }
    }
}
