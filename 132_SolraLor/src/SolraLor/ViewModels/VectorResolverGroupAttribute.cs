/*
 * Immutable index-and-domain pair with value equality; ToAddressSet creates one for each domain to
 * record its position, then reads the index back as the dictionary key and the domain as the
 * value.
 */
using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    sealed class VectorResolverGroupAttribute<T0, T1>
    {
        private readonly T0 indexValue;
        private readonly T1 domainValue;

        public VectorResolverGroupAttribute(T0 index, T1 domain)
        {
            this.indexValue = index;
            this.domainValue = domain;
        }

        public T0 index {get{ return this.indexValue; }}
        public T1 domain { get { return this.domainValue; } }

        public override bool Equals(object value)
        {
            var other = value as VectorResolverGroupAttribute<T0, T1>;
            // A null argument or another type fails the as cast and returns false; otherwise both
            // fields are compared with the default comparers.
            return other != null && EqualityComparer<T0>.Default.Equals(this.indexValue, other.indexValue) && EqualityComparer<T1>.Default.Equals(this.domainValue, other.domainValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked arithmetic lets the seeded multiply-and-add wrap silently, and pairs
                // that are equal under Equals hash alike.
                return (851734302 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.indexValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.domainValue);
            }
        }

        public override string ToString()
        {
            // A null field prints as empty, so index 4 with a null domain gives { index = 4,
            // domain = }.
            return string.Format("{{ index = {0}, domain = {1} }}", this.indexValue?.ToString(), this.domainValue?.ToString());
        }
    }
}
