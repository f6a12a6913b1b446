/*
 * Immutable generic pair of a tdm value and a dante value with value-based equality, hashing and
 * text output, in the style of an anonymous type.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DualDomainRouting
{
    /// <summary>
    /// Provides name/value pairs.
    /// </summary>
    internal sealed class NetworkHelperEditorSerializer<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 tdmValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 danteValue;

        [DebuggerHidden]
        public NetworkHelperEditorSerializer(T0 tdm, T1 dante)
        {
            this.tdmValue = tdm;
            this.danteValue = dante;
        }

        /// <summary>
        /// Gets the value of the <c>tdm</c> property.
        /// </summary>
        public T0 tdm => this.tdmValue;

        /// <summary>
        /// Gets the value of the <c>dante</c> property.
        /// </summary>
        public T1 dante => this.danteValue;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only another instance with the same type arguments can compare equal, each field
            // checked by its type's default comparer, so null fields match null fields.
            var other = value as NetworkHelperEditorSerializer<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(tdmValue, other.tdmValue) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(danteValue, other.danteValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds a fixed seed with each field's hash by multiply-and-add, so equal pairs give
            // equal hashes and swapping the two values usually changes the result.
            return (unchecked(-321324683 * -1521134295) +
                    System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(tdmValue)) *
                    -1521134295 +
                   System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(danteValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literally and a null field prints as empty text, so tdm 3 with
            // dante null gives "{ tdm = 3, dante =  }".
            return string.Format((IFormatProvider)null, "{{ tdm = {0}, dante = {1} }}", this.tdmValue?.ToString(), this.danteValue?.ToString());
        }
    }
}
