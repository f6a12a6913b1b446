/*
 * Immutable pair of two values, exposed as hostDomain and deviceChannel, with value equality.
 * Equals and GetHashCode both use the default comparers of T0 and T1, so two pairs that are equal
 * always hash alike. ToString gives the form "{ hostDomain = a, deviceChannel = b }".
 */
using System;
using System.Diagnostics;

namespace BulkIO
{
    internal sealed class DirectoryConverter<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 second;
        [DebuggerHidden]
        public DirectoryConverter(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 hostDomain
        {
            get { return first; }
        }

        public T1 deviceChannel
        {
            get { return second; }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("{ ");
            // StringBuilder.Append(object) appends nothing for null, so a null member shows as an
            // empty slot.
            sb.Append("hostDomain = "); sb.Append(this.first);
            sb.Append(", ");
            sb.Append("deviceChannel = "); sb.Append(this.second);
            sb.Append(" }");
            return sb.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for null, for any other type and for another pair of generic
            // arguments, and each of those compares unequal.
            DirectoryConverter<T0, T1> o = value as DirectoryConverter<T0, T1>;
            return o != null
                   && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, o.first)
                   && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, o.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each member is folded in by multiplying the running value and adding the member's
            // hash. In the default unchecked context the multiply wraps instead of throwing, and
            // the member order changes the result.
            var hash = 1855204842;
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
            return hash;
        }
    }
}
