/*
 * Immutable pair of two values of any types, with value equality. Two instances are equal when
 * both fields match under each type's default equality comparer, and the hash and string forms are
 * built from the same two fields, so instances work as dictionary or set keys.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.BulkIO
{
    sealed class CommandProvider<T1, T2>
    {
        readonly T1 hostDomainValue;

        readonly T2 deviceChannelValue;

        public CommandProvider(T1 hostDomain, T2 deviceChannel)
        {
            this.hostDomainValue = hostDomain;
            this.deviceChannelValue = deviceChannel;
        }

        public T1 hostDomain
        {
            get
            {
                return this.hostDomainValue;
            }
        }

        public T2 deviceChannel
        {
            get
            {
                return this.deviceChannelValue;
            }
        }

        public override bool Equals(object obj)
        {
            CommandProvider<T1, T2> anon = obj as CommandProvider<T1, T2>;
            // The as-cast yields null for a null argument or any other type, so those compare
            // unequal.
            return anon != null && EqualityComparer<T1>.Default.Equals(this.hostDomainValue, anon.hostDomainValue) && EqualityComparer<T2>.Default.Equals(this.deviceChannelValue, anon.deviceChannelValue);
        }

        public override int GetHashCode()
        {
            // Each field's hash is folded into a seed by multiply-then-add, unchecked so that
            // overflow wraps instead of throwing.
            return unchecked((1564244967 * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.hostDomainValue)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.deviceChannelValue));
        }

        public override string ToString()
        {
            return string.Format("{{ hostDomain = {0}, deviceChannel = {1} }}", this.hostDomainValue, this.deviceChannelValue);
        }
    }
}
