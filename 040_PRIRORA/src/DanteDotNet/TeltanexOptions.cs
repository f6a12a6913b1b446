/*
 * Holds two generic values as an immutable pair with value equality: Equals and GetHashCode
 * combine both fields through the default comparers, so equal pairs hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    internal sealed class TeltanexOptions<T1, T2>
    {
        /// <summary>
        /// Hidden from debugger views; the properties expose the same values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 resourceValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T2 networkIdValue;

        [DebuggerHidden]
        public TeltanexOptions(T1 resourceValue, T2 networkIdValue)
        {
            this.resourceValue = resourceValue;
            this.networkIdValue = networkIdValue;
        }

        /// <summary>
        /// Returns the Resource value.
        /// </summary>
        public T1 resource => resourceValue;

        /// <summary>
        /// Returns the NetworkId value.
        /// </summary>
        public T2 networkId => networkIdValue;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only another instance with exactly the same type arguments matches; null and other
            // types return false.
            return value is TeltanexOptions<T1, T2> details
                && EqualityComparer<T1>.Default.Equals(resourceValue, details.resourceValue)
                && EqualityComparer<T2>.Default.Equals(networkIdValue, details.networkIdValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add overflow wrap instead of throwing under checked
            // builds.
            return unchecked((-2027207899 * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.resourceValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.networkIdValue));
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Null members render as empty text, since string.Format writes null arguments as
            // empty strings; doubled braces emit literal braces.
            return string.Format((IFormatProvider)null, "{{ resource = {0}, networkId = {1} }}", this.resourceValue?.ToString(), this.networkIdValue?.ToString());
        }

    }
}
